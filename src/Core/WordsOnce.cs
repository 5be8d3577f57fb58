/*
 * Hands out the page prefix from PageWords.Script until Sent records a language, after which
 * Prefix returns an empty string for that language while the other language still gets the script,
 * and Forget lets it be given again.
 */
namespace DefenseManager.Core
{
    /// <summary>
    /// The script to speak before a page that has changed without the player asking.
    /// It is given once for a language and then held back until it is forgotten.
    /// </summary>
    public sealed class WordsOnce
    {
        /// <summary>
        /// Null until the first Sent and again after Forget; otherwise the isChinese value last
        /// passed to Sent, so changing language brings the prefix back.
        /// </summary>
        private bool? _held;

        /// <summary>
        /// The prefix for a page that has changed unasked, or nothing if it was already given
        /// in this language.
        /// </summary>
        public string Prefix(bool isChinese) => _held == isChinese ? "" : PageWords.Script(isChinese);

        /// <summary>
        /// Record that the prefix has been given, so it is not given again.
        /// </summary>
        public void Sent(bool isChinese) => _held = isChinese;

        /// <summary>
        /// Allow the prefix to be given again.
        /// </summary>
        public void Forget() => _held = null;

    }
}
