/*
 * Stand-in for the parts of UnityEngine the plugin uses: components, keys and input, the frame
 * count, vectors and the streaming assets folder. The host plays Unity's frame loop: it sets the
 * keys pressed this frame and the frame count, and calls Update on each running component.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        /// <summary>Every component made, in the order made; the host's frame loop updates them.</summary>
        public static readonly List<MonoBehaviour> Running = new();

        public MonoBehaviour(IntPtr pointer) => Running.Add(this);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1,
    }

    public static class Input
    {
        /// <summary>The keys that went down this frame; the host fills it before the frame.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new();

        public static bool anyKeyDown => KeysDown.Count > 0;
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }

    public static class Time
    {
        public static int frameCount { get; set; }
    }

    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x;
        public float y = y;
        public float z = z;
        public static Vector3 zero => default;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }
}
