/*
 * Stands in for the game behind each Core interface. The fakes return state the test sets and
 * record the calls made on them, so tests can assert what was queued, started, switched, written
 * or given. Make builds the records fed in, with defaults the tests rely on: damaged defenses
 * named "D" plus their id, and a home survey holding only wood.
 */
using DefenseManager.Core;

namespace DefenseManager.Tests.Core;

/// <summary>A base to read, and a record of the work queued, started and installed on it.</summary>
sealed class FakeDefenseGame(DefenseRead read) : IDefenseGame
{
    /// <summary>
    /// Wraps the survey in a ready read, the usual case in tests.
    /// </summary>
    public FakeDefenseGame(Survey survey) : this(new DefenseRead.Ready(survey)) { }
    public readonly List<(Job Job, long Id)> Queued = [];
    public readonly HashSet<long> RefuseQueue = [];
    public bool StartWorks = true;
    public int Starts;
    public long BankGives;
    public bool InstallWorks = true;
    public readonly List<(long Bag, string Square)> Installs = [];

    public DefenseRead Read() => read;
    /// <summary>
    /// An id in RefuseQueue is rejected without being recorded, so Queued holds only accepted work.
    /// </summary>
    public bool TryQueue(Job job, long defenseId)
    {
        if (RefuseQueue.Contains(defenseId)) return false;
        Queued.Add((job, defenseId));
        return true;
    }
    /// <summary>
    /// Counts every call, failed ones included.
    /// </summary>
    public bool TryStart() { Starts++; return StartWorks; }
    /// <summary>
    /// Returns BankGives whatever the id asked for; positive, zero and negative values let a test
    /// pick the outcome.
    /// </summary>
    public long TakeOutOfBank(int configId) => BankGives;
    /// <summary>
    /// Records the attempt before returning InstallWorks, so failed installs still show up.
    /// </summary>
    public bool TryInstall(long bagId, string square) { Installs.Add((bagId, square)); return InstallWorks; }
}

/// <summary>Powered units whose state follows the switches the game accepted.</summary>
sealed class FakePowerGame : IPowerGame
{
    public readonly List<PowerUnit> Units = [];
    public readonly List<Spot> Zombies = [];
    public int Clock;
    public bool Locked;
    public GameLoad Load = new(1, 1);
    public readonly HashSet<long> Refuse = [];
    public int Switches;

    /// <summary>
    /// Spreads Units and Zombies into new lists, so a scene read earlier keeps its values after
    /// later switches.
    /// </summary>
    public PowerScene? ReadPower() => new([.. Units], false, [.. Zombies], Clock, Locked, Load);
    /// <summary>
    /// Every call is counted, refused ones included. A refused id returns null and leaves its unit
    /// as it was; otherwise the unit is replaced with the new state, which is also returned.
    /// </summary>
    public bool? TrySwitch(long defenseId, bool isOn)
    {
        Switches++;
        if (Refuse.Contains(defenseId)) return null;
        int i = Units.FindIndex(unit => unit.Id == defenseId);
        Units[i] = Units[i] with { IsOn = isOn };
        return isOn;
    }
}

sealed class FakePowerFile : IPowerFile
{
    public string Text = "";
    public bool ReadFails;
    public bool WriteFails;
    public string? Read() => ReadFails ? null : Text;
    /// <summary>
    /// A failed write leaves the old text in place.
    /// </summary>
    public bool Replace(string text)
    {
        if (WriteFails) return false;
        Text = text;
        return true;
    }
}

/// <summary>The grants held and events fired; a grant in Ungivable never arrives.</summary>
sealed class FakeUnlockGame : IUnlockGame
{
    public readonly HashSet<Grant> Held = [];
    public readonly HashSet<int> Events = [];
    public readonly HashSet<Grant> Ungivable = [];
    public readonly List<List<Grant>> Gifts = [];

    public bool Has(Grant grant) => Held.Contains(grant);
    /// <summary>
    /// Each batch is copied into Gifts, so tests can check which grants went together and in what
    /// order. Grants in Ungivable never become held.
    /// </summary>
    public void Give(IReadOnlyList<Grant> grants)
    {
        Gifts.Add([.. grants]);
        Held.UnionWith(grants.Where(grant => !Ungivable.Contains(grant)));
    }
    public void Take(Grant grant) => Held.Remove(grant);
    public bool HasEventFired(int eventId) => Events.Contains(eventId);
}

static class Make
{
    /// <summary>
    /// Item ids used as keys in both costs and survey materials.
    /// </summary>
    public const int Wood = 1;
    public const int Stone = 2;

    /// <summary>A defense at (x, 0, z), damaged by default, costing the given wood.</summary>
    public static Defense Defense(long id, double x = 0, double z = 0, int wood = 0, int current = 50,
        bool broken = false, bool repairQueued = false, bool removeQueued = false, string? blocked = null,
        string? name = null, DefensePower? power = null, int configId = 7) =>
        new(id, configId, name ?? "D" + id, "icon", current, 100, broken, new Spot(x, 0, z),
            new Dictionary<int, int> { [Wood] = wood }, blocked!, repairQueued, removeQueued, power);

    /// <summary>A home base with the given wood, the character at the origin.</summary>
    public static Survey Survey(int wood, params Defense[] defenses) =>
        new(defenses, new Spot(0, 0, 0),
            new Dictionary<int, Material> { [Wood] = new("Wood", "wood.png", wood) },
            QueueOnStart.StartsAtOnce, IsWaveLocked: false, IsHome: true);

    public static YardSquare Square(string name, int row, double x, double z, bool owned = true) =>
        new(name, row, x, z, owned, 10);

    public static Yard Yard(params YardSquare[] squares) => new(squares, []);

    /// <summary>
    /// Units sit on the x axis, are named "U" plus their id, and are off by default.
    /// </summary>
    public static PowerUnit Unit(long id, int configId = 7, double x = 0, bool isOn = false,
        bool electrical = true, bool broken = false, string? name = null) =>
        new(id, configId, name ?? "U" + id, new Spot(x, 0, 0), electrical, broken, true, isOn);

    /// <summary>
    /// No per-defense modes are set; each (config id, mode) pair becomes a per-type mode beside the
    /// global one.
    /// </summary>
    public static PowerPolicy Policy(PowerMode global, params (int ConfigId, PowerMode Mode)[] types) =>
        new(new PowerSettings(new Dictionary<DefenseKey, PowerMode>(),
            types.ToDictionary(type => type.ConfigId, type => type.Mode)), global);
}
