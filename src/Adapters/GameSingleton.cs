/*
 * The other half of GameSingleton: whether a game singleton has been created, asked without
 * creating it.
 */
using System;
using GameCore.HotUpdate;

namespace DefenseManager.Adapters
{
    internal static partial class GameSingleton
    {
        /// <summary>
        /// True once the singleton exists. Reading the instance pointer makes no managed wrapper and
        /// creates nothing.
        /// </summary>
        public static bool IsCreated<T>() where T : BaseSingleton<T>, new() => Pointer<T>() != IntPtr.Zero;
    }
}
