using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>Outcome of a bulk repair request.</summary>
public sealed record RepairTally(int Queued, int AlreadyQueued,
    IReadOnlyList<Shortfall> Short, int Blocked, string? BlockedReason,
    int BeingRemoved, int Refused);

/// <summary>Outcome of a bulk clear request.</summary>
public sealed record ClearTally(int Queued, int AlreadyQueued, int BeingRepaired, int Refused);

/// <summary>One door the bulk repair could not fit, and what it lacked.</summary>
public sealed record Shortfall(string Name, IReadOnlyList<Need> Missing);
