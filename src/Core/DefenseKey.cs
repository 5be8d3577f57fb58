/*
 * builds a key from a config id and a position scaled to whole tenths, writes it as four
 * invariant-culture integers joined by colons, and parses that text back, so ToString and TryParse
 * round-trip.
 */
using System.Globalization;

namespace DefenseManager.Core;

/// <summary>
/// identifies a structure by what it is and where it stands rather
/// than by its id. the position is kept in tenths of a metre.
/// </summary>
public readonly record struct DefenseKey
	( int ConfigId
	, long X
	, long Y
	, long Z
	)
{
	private const char Separator = ':';

	/// <summary>
	/// for example x = 1.25 becomes 12.5 and rounds to 13, while -1.25 becomes -13.
	/// </summary>
	public static DefenseKey Of(int configId, Spot position) =>
		new DefenseKey(
			  ConfigId: configId
			, X: DefenseKey.Tenths(position.X)
			, Y: DefenseKey.Tenths(position.Y)
			, Z: DefenseKey.Tenths(position.Z)
			);

	public static bool TryParse(string text, out DefenseKey key)
	{
		string[] parts = text.Split(DefenseKey.Separator);
		// key is set to default first so every failing return leaves it zeroed.
		key = default;

		// the config id takes digits only, with no sign or spaces, while coordinates may carry a
		// leading sign; any extra or missing colon fails.
		if (parts.Length != 4
		|| !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int configId)
		|| !DefenseKey.TryLong(parts[1], out long x)
		|| !DefenseKey.TryLong(parts[2], out long y)
		|| !DefenseKey.TryLong(parts[3], out long z))
		{
			return false;
		}

		key = new DefenseKey(ConfigId: configId, X: x, Y: y, Z: z);
		return true;
	}

	public override string ToString() =>
		string.Join(
			  DefenseKey.Separator
			, new string[]
				{ this.ConfigId.ToString(CultureInfo.InvariantCulture)
				, DefenseKey.Text(this.X)
				, DefenseKey.Text(this.Y)
				, DefenseKey.Text(this.Z)
				}
			);

	/// <summary>
	/// rounds to the tenth, half away from zero.
	/// </summary>
	private static long Tenths(double metres) =>
		(long) Math.Round(metres * 10.0d, MidpointRounding.AwayFromZero);

	private static string Text(long tenths) =>
		tenths.ToString(CultureInfo.InvariantCulture);

	private static bool TryLong(string text, out long value) =>
		long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
}
