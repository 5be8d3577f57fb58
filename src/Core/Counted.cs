/*
 * Formats a count with its singular or plural phrase.
 */
namespace DefenseManager.Core;

public readonly record struct Counted(Phrase One, Phrase Many)
{
    public string Say(bool isChinese, int count, params object[] more)
    {
        // Count fills {0}; extra arguments shift to {1} onward.
        object[] args = new object[more.Length + 1];
        args[0] = count;
        more.CopyTo(args, 1);
        // Only exactly one is singular; zero takes Many.
        return (count == 1 ? One : Many).Say(isChinese, args);
    }
}
