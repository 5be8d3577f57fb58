/*
 * DefenseView.Build turns a Survey and an optional PowerPolicy into the JSON the page shows, and
 * these tests parse it back and compare fields as text. ViewDelta holds the rows of the last model
 * marked Sent. It replaces each byte-identical row with its id string, and sends the model whole
 * when its shape doesn't fit.
 */
using System.Text.Json;
using DefenseManager.Core;
using static DefenseManager.Tests.Core.Make;

namespace DefenseManager.Tests.Core;

public class DefenseViewTests
{
    private static JsonElement View(Survey survey, PowerPolicy? policy = null) =>
        JsonDocument.Parse(DefenseView.Build(survey, policy)).RootElement;

    /// <summary>The named fields, as text, of the row with the id, or of the whole view.</summary>
    private static string Fields(JsonElement view, string? id, params string[] names)
    {
        // Single fails the test unless exactly one row has the id; a JSON null reads as an empty
        // string, which is why missing notes and power compare as "".
        var at = id is null ? view : view.GetProperty("defenses").EnumerateArray().Single(row => row.GetProperty("id").GetString() == id);
        return string.Join(" ", names.Select(name => at.GetProperty(name).ToString()));
    }

    /// <summary>
    /// The first argument, 10, is the free Wood shown for the first material.
    /// </summary>
    private static readonly Survey Base = Survey(10,
        Defense(2, name: "Bravo", current: 0, broken: true, repairQueued: true, removeQueued: true),
        Defense(3, name: "Alpha", current: 100),
        Defense(1, name: "Alpha", wood: 3),
        Defense(4, name: "Charlie", current: 0, broken: true, wood: 12));

    [Fact]
    public void Rows_are_sorted_by_name_then_id_with_state_queue_and_verdicts()
    {
        var view = View(Base);

        // Sorted by name, then by id: Alpha 1, Alpha 3, Bravo 2, Charlie 4.
        Assert.Equal(["1", "3", "2", "4"], view.GetProperty("defenses").EnumerateArray().Select(row => row.GetProperty("id").GetString()));
        // Rows 1 and 4 can be repaired, and row 2 is already queued; only row 4 is broken and not
        // queued for removal.
        Assert.Equal("2 1 ", Fields(view, null, "repairAll", "clearAll", "locked"));
        // 15 is defense 1's 3 Wood plus defense 4's 12.
        Assert.Equal("10 15", Fields(view.GetProperty("materials")[0], null, "free", "need"));
        Assert.Equal("damaged True", Fields(view, "1", "state", "canRepair"));
        Assert.Equal("intact", Fields(view, "3", "state"));
        Assert.Equal("broken remove False", Fields(view, "2", "state", "queued", "canRemove"));
        // Defense 4's 12 Wood is checked against all 10 free, so it is 2 short.
        Assert.Equal("Needs 2 more Wood False True", Fields(view, "4", "why", "canRepair", "canRemove"));
        Assert.Equal("2", Fields(view.GetProperty("defenses")[3].GetProperty("cost")[0], null, "short"));
    }

    [Fact]
    public void A_locked_base_turns_every_row_off_and_names_the_wave_first()
    {
        // When the base is both wave-locked and away from home, the wave lock is the reason shown,
        // and no row can be repaired or removed.
        var view = View(Base with { IsWaveLocked = true, IsHome = false });

        Assert.Equal(Texts.WaveLocked.En, Fields(view, null, "locked"));
        Assert.Equal("False False", Fields(view, "1", "canRepair", "canRemove"));
        Assert.Equal("False", Fields(view, "4", "canRemove"));
        Assert.Equal(Texts.AwayFromHome.En, Fields(View(Base with { IsHome = false }), null, "locked"));
    }

    [Fact]
    public void Power_shows_only_for_a_switch_under_a_policy()
    {
        var survey = Survey(0, Defense(1, power: new DefensePower(true, true), configId: 9), Defense(2));
        // Type 9's Proximity overrides the global AlwaysOn; defense 2 has no power data, and with
        // no policy no power is shown.
        var view = View(survey, Policy(PowerMode.AlwaysOn, (9, PowerMode.Proximity)));

        Assert.Equal("True True Proximity", Fields(view.GetProperty("defenses")[0].GetProperty("power"), null, "on", "managed", "mode"));
        Assert.Equal("", Fields(view, "2", "power"));
        Assert.Equal("", Fields(View(survey), "1", "power"));
    }

    [Fact]
    public void Bar_counts_work_for_the_buttons_or_says_why_there_is_none()
    {
        // Ready counts work for the buttons, NotReady gives the reason with zero counts, and
        // NoGame gives no bar.
        Assert.Equal("{\"note\":null,\"locked\":null,\"repairAll\":2,\"clearAll\":1}", DefenseView.Bar(new DefenseRead.Ready(Base)));
        Assert.Equal("{\"note\":\"Can't manage defenses right now: busy.\",\"locked\":null,\"repairAll\":0,\"clearAll\":0}",
            DefenseView.Bar(new DefenseRead.NotReady("busy")));
        Assert.Null(DefenseView.Bar(new DefenseRead.NoGame()));
    }
}

public class ViewDeltaTests
{
    private const string A = "{\"id\":\"1\",\"hp\":5}";
    /// <summary>
    /// B holds an escaped quote and "}]" inside a string, so row ends must be found by reading JSON
    /// strings, not by searching for brackets.
    /// </summary>
    private const string B = "{\"id\":\"2\",\"n\":\"x\\\"}]\"}";

    private static string Model(params string[] rows) => "{\"note\":null,\"defenses\":[" + string.Join(",", rows) + "],\"tail\":1}";

    [Fact]
    public void Only_rows_byte_identical_to_those_sent_are_replaced_by_their_id()
    {
        var delta = new ViewDelta();
        Assert.Equal(Model(A, B), delta.Next(Model(A, B)));
        delta.Sent();

        var changed = "{\"id\":\"1\",\"hp\":5 }";
        // One added space makes row 1 differ, so it goes whole while B becomes "2".
        Assert.Equal(Model(changed, "\"2\""), delta.Next(Model(changed, B)));
        delta.Sent();
        Assert.Equal(Model("\"1\"", "\"2\""), delta.Next(Model(changed, B)));
    }

    [Fact]
    public void Without_Sent_or_after_Forget_the_model_goes_whole()
    {
        var delta = new ViewDelta();
        delta.Next(Model(A));
        // A model passed to Next but not marked Sent is not held.
        Assert.Equal(Model(A), delta.Next(Model(A)));
        delta.Sent();
        delta.Forget();
        Assert.Equal(Model(A), delta.Next(Model(A)));
    }

    [Fact]
    public void The_page_holds_only_the_rows_of_the_last_model_sent()
    {
        var delta = new ViewDelta();
        delta.Next(Model(A, B));
        delta.Sent();
        delta.Next(Model(A));
        delta.Sent();
        // Once a model without B is sent, B is no longer held and goes whole.
        Assert.Equal(Model("\"1\"", B), delta.Next(Model(A, B)));
    }

    [Fact]
    public void A_model_of_another_shape_goes_whole_and_leaves_nothing_held()
    {
        var delta = new ViewDelta();
        delta.Next(Model(A));
        delta.Sent();
        // Two rows with the same id make the model go whole.
        Assert.Equal(Model(A, A), delta.Next(Model(A, A)));
        delta.Sent();
        // After a whole model nothing is held, so even A goes whole.
        Assert.Equal(Model(A), delta.Next(Model(A)));
        delta.Sent();
        var badId = Model(A, "{\"id\":\"x\"}");
        // A row with id "x" also makes the whole model go out unchanged, though A is held.
        Assert.Equal(badId, delta.Next(badId));
    }
}
