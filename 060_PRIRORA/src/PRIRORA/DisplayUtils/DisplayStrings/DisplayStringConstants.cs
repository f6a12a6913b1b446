/*
 * Display strings, two of which depend on an options flag that is read once when the type
 * initialises.
 */
namespace PRIRORA.DisplayUtils.DisplayStrings;

public static class DisplayStringConstants
{
	/// <summary>
	/// Being static readonly, these keep the flag's value from first use.
	/// </summary>
	private static readonly string FreqOff = Options.Options.PluginMatchingTextValueDisplay ? "OUT" : "Off";
	private static readonly string InfiniteRatio = Options.Options.PluginMatchingTextValueDisplay ? "INF" : "Infinity";

	public static string FreqOffString => FreqOff;

	public static string InfiniteRatioString => InfiniteRatio;

	public const string GainOffString = "Off";
	public const string InfinityString = "Infinity";
}
