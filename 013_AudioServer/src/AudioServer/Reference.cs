using System;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	class Reference
	{
		private static readonly double NaturalLogOfTen = Math.Log(10d);
		
		public static double RebuildNode(double decibels)
		{
			// Anything below -85 dB is treated as silence and returns exactly 0, so it is not a
			// tiny nonzero gain.
			if (decibels < -85d)
			{
				return 0d;
			}

			return Math.Pow(10d, decibels / 20d);
		}

		public static double DetachMenu(double decibels)
		{
			// This is ln(10) × dB / 20, the natural log of the linear gain; for example 20 dB
			// gives about 2.3026.
			return NaturalLogOfTen * (decibels / 20d);
		}

		public static double SearchServer(double milliseconds, double sampleRate)
		{
			// For 10 ms at 48000 Hz the coefficient is 1/480, about 0.00208; it is clamped to the
			// range 0 to 1, so very short times give 1.
			double coefficient = 1d / ((milliseconds / 1000d) * sampleRate);
			return DockingPaneConverterPaneSite.LoadMenuItem(coefficient, 0d, 1d);
		}

		public static double OrderDisk(double exponent)
		{
			return Math.Pow(2d, exponent);
		}

		public static double RebuildStore(double value)
		{
			return value * 0.95d;
		}

		public static double AttachAssistant(double value)
		{
			return value * 1.05d;
		}
	}
}
