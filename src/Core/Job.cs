/*
 * Names the two kinds of work a press can queue on a defense.
 */
namespace DefenseManager.Core;

/// <summary>
/// The work queued on one defense: mending it, or taking it down.
/// </summary>
public enum Job
{
    Repair,
    Remove,
}
