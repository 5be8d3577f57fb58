using DefenseManager.Core;

namespace DefenseManager.Tests.Core;

/// <summary>A base to read, and a record of the work queued, started and installed on it.</summary>
sealed class FakeDefenseGame(DefenseRead read) : IDefenseGame
{
    public FakeDefenseGame(Survey survey) : this(new DefenseRead.Ready(survey)) { }
    public List<(Job Job, long Id)> Queued { get; } = [];
    public HashSet<long> RefuseQueue { get; } = [];
    public bool StartWorks { get; set; } = true;
    public int Starts { get; private set; }
    public long BankGives { get; set; }
    public int BankAsks { get; private set; }
    public bool InstallWorks { get; set; } = true;
    public List<(long Bag, string Square)> Installs { get; } = [];

    public DefenseRead Read() => read;
    public bool TryQueue(Job job, long defenseId)
    {
        if (RefuseQueue.Contains(defenseId)) return false;
        Queued.Add((job, defenseId));
        return true;
    }
    public bool TryStart() { Starts++; return StartWorks; }
    public long TakeOutOfBank(int configId) { BankAsks++; return BankGives; }
    public bool TryInstall(long bagId, string square) { Installs.Add((bagId, square)); return InstallWorks; }
}

/// <summary>Powered units whose state follows the switches the game accepted.</summary>
sealed class FakePowerGame : IPowerGame
{
    public List<PowerUnit> Units { get; } = [];
    public List<Spot> Zombies { get; } = [];
    public bool Wave { get; set; }
    public int Clock { get; set; }
    public bool Locked { get; set; }
    public GameLoad Load { get; set; } = new(1, 1);
    public HashSet<long> Refuse { get; } = [];
    public int Switches { get; private set; }

    public PowerScene? ReadPower() => new([.. Units], Wave, [.. Zombies], Clock, Locked, Load);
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
    public string Text { get; set; } = "";
    public bool ReadFails { get; set; }
    public bool WriteFails { get; set; }
    public string? Read() => ReadFails ? null : Text;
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
    public HashSet<Grant> Held { get; } = [];
    public HashSet<int> Events { get; } = [];
    public HashSet<Grant> Ungivable { get; } = [];
    public List<List<Grant>> Gifts { get; } = [];

    public bool Has(Grant grant) => Held.Contains(grant);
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
    public const int Wood = 1;
    public const int Stone = 2;

    /// <summary>A defense at (x, 0, z), damaged by default, costing the given wood.</summary>
    public static Defense Defense(long id, double x = 0, double z = 0, int wood = 0, int current = 50,
        bool broken = false, bool repairQueued = false, bool removeQueued = false, string? blocked = null,
        string? name = null, DefensePower? power = null, int configId = 7) =>
        new(id, configId, name ?? "D" + id, "icon", current, 100, broken, new Spot(x, 0, z),
            new Dictionary<int, int> { [Wood] = wood }, blocked!, repairQueued, removeQueued, power);

    /// <summary>A home base, character at the origin, with the given wood and stone.</summary>
    public static Survey Survey(int wood, params Defense[] defenses) =>
        new(defenses, new Spot(0, 0, 0),
            new Dictionary<int, Material>
            {
                [Wood] = new("Wood", "wood.png", wood),
                [Stone] = new("Stone", "stone.png", 0),
            },
            QueueOnStart.StartsAtOnce, IsWaveLocked: false, IsHome: true);

    public static YardSquare Square(string name, int row, double x, double z, bool owned = true) =>
        new(name, row, x, z, owned, 10);

    public static Yard Yard(params YardSquare[] squares) => new(squares, []);

    public static Dictionary<int, int> Cost(int wood, int stone = 0) =>
        new() { [Wood] = wood, [Stone] = stone };

    public static PowerUnit Unit(long id, int configId = 7, double x = 0, bool isOn = false,
        bool electrical = true, bool broken = false, string? name = null) =>
        new(id, configId, name ?? "U" + id, new Spot(x, 0, 0), electrical, broken, true, isOn);

    public static PowerPolicy Policy(PowerMode global, params (int ConfigId, PowerMode Mode)[] types) =>
        new(new PowerSettings(new Dictionary<DefenseKey, PowerMode>(),
            types.ToDictionary(type => type.ConfigId, type => type.Mode)), global);
}
