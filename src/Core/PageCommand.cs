/*
 * Turns text messages posted by the page into a closed set of typed command records. IsOurs gates
 * on the shared prefix, and Parse splits the rest on '|' and picks a record from the command name
 * and its field count together. Small helpers then validate each field before a record is built.
 * Any message that fails a check, whether foreign, null or malformed, becomes Unknown instead of
 * throwing, so callers can switch over the result without a try block.
 */
using System;
using System.Globalization;

namespace DefenseManager.Core
{
    /// <summary>
    /// A message the page posted upward. Every player interaction arrives as
    /// one of these.
    /// </summary>
    /// <remarks>
    /// The page keeps no state, so it cannot tell us what it rendered. Each
    /// command therefore carries everything needed to answer it. An
    /// <c>Install</c>, for example, carries the config id.
    /// </remarks>
    public abstract record PageCommand
    {
        /// <summary>Every command starts with this, so an unrelated message never matches.</summary>
        public const string Prefix = "slmod|defensemanager|";

        /// <summary>
        /// The literal mode token for power and powertype that parses to a null PowerMode, meaning
        /// off.
        /// </summary>
        public const string NoMode = "none";

        /// <summary>
        /// Private, so only the nested records can derive from PageCommand, and a switch over a
        /// parsed command sees only these kinds.
        /// </summary>
        private PageCommand()
        {
        }

        /// <summary><c>repairall|</c></summary>
        public sealed record RepairAll : PageCommand;

        /// <summary><c>clearbroken|</c></summary>
        public sealed record ClearBroken : PageCommand;

        /// <summary>
        /// <c>repairrow|<i>n</i></c> — repair what is on display row
        /// <i>n</i>. The row is a page display index, which is all the page
        /// ever sees.
        /// </summary>
        public sealed record RepairRow(int Row) : PageCommand;

        /// <summary><c>repair|id</c> — repair a defense.</summary>
        public sealed record Repair(long DefenseId) : PageCommand;

        /// <summary><c>remove|id</c> — delete a placed defense.</summary>
        public sealed record Remove(long DefenseId) : PageCommand;

        /// <summary>
        /// <c>install|square|configid</c> — place the defense configured as
        /// <c>ConfigId</c> on <c>Square</c>.
        /// </summary>
        public sealed record Install(string Square, int ConfigId) : PageCommand;

        /// <summary><c>power|id|mode</c> — a power mode; none = off.</summary>
        public sealed record Power(long DefenseId, PowerMode? Mode) : PageCommand;

        /// <summary><c>powertype|id|mode</c> — a power mode; none = off.</summary>
        public sealed record PowerType(long DefenseId, PowerMode? Mode) : PageCommand;

        /// <summary><c>set|key|value</c> — a plugin setting.</summary>
        public sealed record Setting(SettingChange Change) : PageCommand;

        /// <summary><c>toggle|</c></summary>
        public sealed record Toggle : PageCommand;

        /// <summary><c>ready|</c></summary>
        public sealed record Ready : PageCommand;

        /// <summary><c>noscript|</c></summary>
        public sealed record NoScript : PageCommand;

        /// <summary><c>resend|</c></summary>
        public sealed record Resend : PageCommand;

        /// <summary><c>close|</c></summary>
        public sealed record Close : PageCommand;

        /// <summary>A message this build does not know or cannot read.</summary>
        public sealed record Unknown(string Text) : PageCommand;

        /// <summary>
        /// Ordinal and case-sensitive, so "SLMOD|..." is not ours; a null message returns false
        /// here instead of throwing.
        /// </summary>
        public static bool IsOurs(string message) =>
            message != null && message.StartsWith(Prefix, StringComparison.Ordinal);

        /// <summary>
        /// Total: anything that is not ours and anything that is malformed
        /// comes back as <see cref="Unknown"/>, because this parser is reachable
        /// by anyone who can type a chat line — <c>;dslmod|defensemanager|power|banana|3</c>
        /// must not throw, and must not be mistaken for a power command.
        /// </summary>
        public static PageCommand Parse(string message)
        {
            // Null and foreign text both land here, so Unknown.Text may be null.
            if (!IsOurs(message))
            {
                // The raw message is kept unchanged, prefix included, so a caller can log exactly
                // what arrived.
                return new Unknown(message);
            }

            // Split keeps empty fields, so the field count counts them too: "repair|" yields
            // ["repair", ""], length 2, and TryId("") then fails, giving Unknown.
            string[] parts = message.Substring(Prefix.Length).Split('|');

            // Names are compared by exact string, so "powertype" never reaches the "power" arm. A
            // failing guard falls through to the later arms and ends at the discard. For example,
            // "power|banana|3" has TryId("banana") false and becomes Unknown. Row and config id
            // use NumberStyles.None, so "+3", "-1" and " 3" are rejected, and 0 fails the > 0
            // check.
            return (parts[0], parts.Length) switch
            {
                ("toggle", 1) => new Toggle(),
                ("close", 1) => new Close(),
                ("repairall", 1) => new RepairAll(),
                ("clearbroken", 1) => new ClearBroken(),
                ("repairrow", 2) when TryRow(parts[1], out int row) => new RepairRow(row),
                ("repair", 2) when TryId(parts[1], out long id) => new Repair(id),
                ("remove", 2) when TryId(parts[1], out long id) => new Remove(id),
                ("install", 3) when parts[1].Length > 0 && TryConfigId(parts[2], out int configId) => new Install(parts[1], configId),
                ("power", 3) when TryId(parts[1], out long id) && TryMode(parts[2], out PowerMode? mode) => new Power(id, mode),
                ("powertype", 3) when TryId(parts[1], out long id) && TryMode(parts[2], out PowerMode? mode) => new PowerType(id, mode),
                ("set", 3) when SettingChange.Parse(parts[1], parts[2]) is { } change => new Setting(change),
                ("ready", 1) => new Ready(),
                ("noscript", 1) => new NoScript(),
                ("resend", 1) => new Resend(),
                _ => new Unknown(message),
            };
        }

        // Invariant, so a fixed protocol does not change with the player's
        // culture.
        private static bool TryId(string text, out long id) =>
            long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out id);

        // A config id is a positive decimal, with no sign.
        private static bool TryConfigId(string text, out int configId) =>
            int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out configId) && configId > 0;

        // A display row is 1-based and decimal; no sign, because a row the page
        // never rendered is not a row.
        private static bool TryRow(string text, out int row) =>
            int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out row) && row > 0;

        // "none" is the deliberately empty mode, and the only way turning a
        // defense off can be said.
        private static bool TryMode(string text, out PowerMode? mode)
        {
            // Only the exact lowercase "none" means off; any other text goes to PowerModes.Parse.
            mode = text == NoMode ? null : PowerModes.Parse(text);

            // Succeeds for "none", or when parsing produced a value. A null result from text other
            // than "none" fails the guard, so an unreadable mode is never read as off.
            return text == NoMode || mode != null;
        }
    }
}
