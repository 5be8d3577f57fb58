/*
 * Ties a grant to its groups and its game-side sources.
 */
namespace DefenseManager.Core;

public sealed record UnlockGrant(Grant Grant, UnlockGroup[] Groups, int[] SourceEvents, string[] SourceTags);
