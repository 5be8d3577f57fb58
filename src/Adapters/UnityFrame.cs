/*
 * The number of the frame Unity is on.
 */
using UnityEngine;

namespace DefenseManager.Adapters;

internal static class UnityFrame
{
    /// <summary>Counts up by one each frame, so two calls in one frame give the same number.</summary>
    public static int Count() => Time.frameCount;
}
