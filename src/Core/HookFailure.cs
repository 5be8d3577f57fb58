namespace DefenseManager.Core
{
    using System;
    /// <summary>A hook that did not attach, recognised by the prefix of its message.</summary>
    public static class HookFailure
    {
        public const string Prefix = "could not hook";
        public static bool Is(string message) => message.StartsWith(Prefix, StringComparison.Ordinal);
    }
}
