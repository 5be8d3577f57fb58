/*
 * Produces a JavaScript statement that sets window.__sldefenseWords to an object mapping each
 * Texts.Page key to its wording in one language.
 */
using System.Linq;

namespace DefenseManager.Core;

public static class PageWords
{
    /// <summary>
    /// Both statements are built once at type initialization, so Script only chooses between them.
    /// </summary>
    private static readonly string English = Statement(false);
    private static readonly string Chinese = Statement(true);

    public static string Script(bool isChinese) => isChinese ? Chinese : English;

    private static string Statement(bool isChinese) =>
        "window.__sldefenseWords={" +
        string.Join(",", Texts.Page.Select(word => JsText.Literal(word.Key) + ":" +
            JsText.Literal(word.Phrase.Pick(isChinese)))) +
        "};";
}
