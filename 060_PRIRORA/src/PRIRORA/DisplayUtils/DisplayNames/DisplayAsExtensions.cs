/*
 * Maps a DisplayAs kind to the unit suffix shown after a value with a single switch; only time
 * values look at the DisplayUnits argument, and kinds with no unit give an empty string.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils.DisplayNames {
	/// <summary>
	/// Extensions to DisplayAs
	/// </summary>
	public static class DisplayAsExtensions {
		public static string GetDefaultUnits(this DisplayAs displayAs, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsMilliseconds) {
			switch(displayAs) {
			case DisplayAs.DisplayAsGain:
				return "dB";
			case DisplayAs.DisplayAsAnalogueLevel:
				return "dBu";
			case DisplayAs.DisplayAsFenledex:
				return "dBSPL";
			case DisplayAs.DisplayAsDbFS:
				return "dBFS";
			case DisplayAs.DisplayAsFreq:
				return "Hz";
			case DisplayAs.DisplayAsTime:
				// For time, the suffix comes from displayUnits, and any unit not listed here,
				// including the milliseconds default, gives "ms".
				switch(displayUnits) {
				case DisplayUnits.DisplayUnitsMinutes:
					return "min";
				case DisplayUnits.DisplayUnitsSeconds:
					return "s";
				case DisplayUnits.DisplayUnitsHz:
					return "Hz";
				case DisplayUnits.DisplayUnitsBpm:
					return "BPM";
				default:
					return "ms";
				}

			case DisplayAs.DisplayAsPercent:
				return "%";
			case DisplayAs.DisplayAsSpeed:
				return "m/s";
			case DisplayAs.DisplayAsMicSensitivity:
				return "mV/Pa";
			case DisplayAs.DisplayAsSemitonePitchInterval:
				return "stn";
			case DisplayAs.DisplayAsBpm:
				return "BPM";
			case DisplayAs.DisplayAsDistance:
				return "m";
			case DisplayAs.DisplayAsIntReal:
			// IntReal falls through, so it shares the degree sign with Angle.
			case DisplayAs.DisplayAsAngle:
				return "°";
			// unknown, meter and signed percent
			default:
				return string.Empty;
			}
		}
	}
}
