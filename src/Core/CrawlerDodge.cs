/*
 * Swaps the configured crawler dodge chances into a rule string. The string is split on ';',
 * matching entries are rewritten and the pieces are joined back with ';'. The old and the current
 * crawler type both take the Crawler chance.
 */
using System.Globalization;
using System.Linq;

namespace DefenseManager.Core;

// The crawler dodge chances, rewritten into a zombie dodge rule string.
//
// 爬行者闪避概率，改写为僵尸闪避规则字符串。
//
// Entries are separated by ';' and have three ':'-separated fields, the first being the
// zombie type. The Core replaces the last field of each crawler's own entry with its
// chance and writes everything else back unchanged.
//
// 各条目以 ';' 分隔，每条有三个以 ':' 分隔的字段，第一个是僵尸类型。
// Core 只把每种爬行者自己那一条的最后一个字段替换为其概率，其余原样写回。
public sealed record CrawlerDodge(float Crawler, float ArmoredCrawler)
{
    private const int OldCrawlerId = 9008;
    private const int CrawlerId = 9109;
    private const int ArmoredCrawlerId = 9110;

    // A rule string with each crawler's own entries rewritten; every other entry is
    // returned untouched.
    public string Rewrite(string rules) => string.Join(";", rules.Split(';').Select(RewriteEntry));

    private string RewriteEntry(string entry)
    {
        var fields = entry.Trim().Split(':');
        // An entry without exactly three fields, or with a non-numeric type, comes back as it was
        // given and untrimmed. This includes the empty piece left by a trailing ';'.
        if (fields.Length != 3 || !int.TryParse(fields[0], out var zombie))
        {
            return entry;
        }

        // For example '9109:x:1' with Crawler 0.25 becomes '9109:x:0.25'. The invariant '0.###'
        // format always uses '.' and drops trailing zeros.
        return ChanceFor(zombie) is { } chance
            ? $"{fields[0]}:{fields[1]}:{chance.ToString("0.###", CultureInfo.InvariantCulture)}"
            : entry;
    }

    private float? ChanceFor(int zombie) => zombie switch
    {
        OldCrawlerId or CrawlerId => Crawler,
        ArmoredCrawlerId => ArmoredCrawler,
        _ => null,
    };
}
