/*
 * Classifies a reading against four thresholds, checking high alarm, high warning, low alarm and
 * then low warning, in that order. With thresholds 80, 70, 10 and 5, a reading of 75 gives
 * HighWarning and 3 gives LowAlarm; with every threshold left at its default of 0, any
 * non-negative value returns HighAlarm.
 */
using System;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class TextFileStream
	{
		public TextFileStream()
		{
			// Use default values
		}

		public Single HighAlarm { get; set; }
		public Single HighWarning { get; set; }
		public Single LowWarning { get; set; }
		public Single LowAlarm { get; set; }

		public GroupConverter LoadMenu(Single value)
		{
			if (value >= this.HighAlarm) return GroupConverter.HighAlarm;
			if (value >= this.HighWarning) return GroupConverter.HighWarning;
			if (value <= this.LowAlarm) return GroupConverter.LowAlarm;
			if (value <= this.LowWarning) return GroupConverter.LowWarning;
			return GroupConverter.Normal;
		}

		internal enum GroupConverter : int
		{
			Normal = 0,
			HighWarning = 2,
			HighAlarm = 1,
			LowWarning = 3,
			LowAlarm = 4
		}
	}
}
