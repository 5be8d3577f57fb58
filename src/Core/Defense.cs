/*
 * holds one placed structure's state as immutable data; IsDamaged and IsPowerManaged are derived
 * from the stored fields, the latter by passing power presence, breakage and operational state to
 * PowerPlanner.
 */
namespace DefenseManager.Core;

/// <summary>
/// one placed defense structure, with its health, cost and queued work.
/// </summary>
public sealed record Defense
	( long Id
	, int ConfigId
	, string Name
	, string Icon
	, int Current
	, int Max
	, bool IsBroken
	, Spot Position
	, IReadOnlyDictionary<int,int> Cost
	, string RepairBlockedReason
	, bool IsRepairQueued
	, bool IsRemovalQueued
	, DefensePower? Power = null
	)
{
	/// <summary>
	/// a max of zero never counts as damaged, whatever current holds.
	/// </summary>
	public bool IsDamaged => this.Max > 0 && this.Current < this.Max;

	/// <summary>
	/// with no power record, operational is passed as false.
	/// </summary>
	public bool IsPowerManaged =>
		PowerPlanner.IsManaged(this.Power is not null, this.IsBroken, this.Power?.IsOperational ?? false);
}

/// <summary>
/// the power state of a placed defense unit.
/// </summary>
public sealed record DefensePower
	(bool IsOn
	, bool IsOperational
	);
