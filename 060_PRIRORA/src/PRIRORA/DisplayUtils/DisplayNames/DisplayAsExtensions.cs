using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils.DisplayNames {
	/// <summary>
	/// Extensions to DisplayAs
	/// </summary>
	public static class DisplayAsExtensions {
		/// <summary>
		/// The units argument is used only for Time and defaults to milliseconds. Any display type
		/// without a case returns an empty string.
		/// </summary>
		public static string GetDefaultUnits(this DisplayAs displayAs, DisplayUnits displayUnits = DisplayUnits.MilliSec) {
			switch(displayAs) {
			case DisplayAs.dB:
				return "dB";
			case DisplayAs.dBu:
				return "dBu";
			case DisplayAs.dBSPL:
				return "dBSPL";
			case DisplayAs.dBFS:
				return "dBFS";
			case DisplayAs.Hz:
				return "Hz";
			case DisplayAs.Time:
				switch(displayUnits) {
				case DisplayUnits.Minutes:
					return "min";
				case DisplayUnits.Seconds:
					return "s";
				case DisplayUnits.Hz:
					return "Hz";
				case DisplayUnits.BPM:
					return "BPM";
				default:
					return "ms";
				}

			case DisplayAs.Percent:
				return "%";
			case DisplayAs.MetersPerSec:
				return "m/s";
			case DisplayAs.Stn:
			// Several scaled-percentage types share the percent sign.
			case DisplayAs.StnVD:
			case DisplayAs.ksPerSec:
			case DisplayAs.Percent10:
				return "%";
			case DisplayAs.Percent100:
				return "%";
			case DisplayAs.mVoltsPerPascal:
				return "mV/Pa";
			case DisplayAs.Slot:
				return "stn";
			case DisplayAs.BPM:
				return "BPM";
			case DisplayAs.Metres:
				return "m";
			case DisplayAs.Degrees:
			case DisplayAs.DegreesEmph:
				return "°";
			// unknown, meter and signed percent
			default:
				return string.Empty;
			}
		}
	}
}
