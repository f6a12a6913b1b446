/*
 * Shared display text for gain or frequency that is off, and for infinite values.
 */
namespace PRIRORA.DisplayUtils {
	/// <summary>
	/// Some string constants
	/// </summary>
	public static class DisplayStringConstants {
		public const string GainOffString = "Off";

		public const string FreqOffString = "Off";
		public const string InfinityString = "Infinity";
	}
}
