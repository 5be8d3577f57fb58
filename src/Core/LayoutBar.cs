namespace DefenseManager.Core
{
    using System;
    /// <summary>
    /// The bar over the layout view: shown only when the setting is on and the layout view is open.
    /// </summary>
    public static class LayoutBar
    {
        public static string? View(bool isEnabled, bool isInLayout, Where where, Func<DefenseRead> read, bool isChinese = false)
            => isEnabled && isInLayout ? Presence.BarView(where, read, isChinese) : null;
    }
}
