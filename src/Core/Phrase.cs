/*
 * Holds an English/Chinese pair and formats the chosen text.
 */
using System.Globalization;

namespace DefenseManager.Core;

public readonly record struct Phrase(string En, string Zh)
{
    public string Pick(bool isChinese) => isChinese ? Zh : En;

    /// <summary>
    /// Invariant culture formats numbers the same way in both languages.
    /// </summary>
    public string Say(bool isChinese, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, Pick(isChinese), args);
}
