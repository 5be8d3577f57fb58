using System;
namespace DefenseManager.Core
{
    /// <summary>
    /// Two ways a hotkey fires that it must not: while a text field is being typed
    /// and while no key is bound.
    /// </summary>
    internal static class Hotkey
    {
        public const string DefaultKey = "None";

        public static bool Fires(bool isBound, Func<bool> isPressed, Func<bool> isTyping)
            => isBound && isPressed() && isTyping() is false;
    }
}
