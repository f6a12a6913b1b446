/*
 * Holds four thresholds and maps a reading to an LED state, checking the high thresholds before
 * the low ones.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;

using Options;

namespace AudioEngine
{
	internal class RegistryCollection
	{
		private float highAlarm;
		private float highWarning;
		private float lowWarning;
		private float lowAlarm;

		public RegistryCollection()
		{
		}

		public float HighAlarm { get { return highAlarm; } set { highAlarm = value; } }
		public float HighWarning { get { return highWarning; } set { highWarning = value; } }
		public float LowWarning { get { return lowWarning; } set { lowWarning = value; } }
		public float LowAlarm { get { return lowAlarm; } set { lowAlarm = value; } }

		/// <summary>
		/// With thresholds 90/80/20/10, a reading of 85 gives AmberLightOn, 15 gives AmberFlashing,
		/// 5 gives RedFlashing and 50 gives GreenLightOn. While all fields are still 0, any
		/// non-negative value gives RedLightOn.
		/// </summary>
		public LedState OpenIcon(float speed)
		{
			if (speed >= highAlarm)
				return LedState.RedLightOn;
			if (speed >= highWarning)
				return LedState.AmberLightOn;
			if (speed <= lowAlarm)
				return LedState.RedFlashing;
			if (speed <= lowWarning)
				return LedState.AmberFlashing;
			return LedState.GreenLightOn;
		}
		internal enum LedState
		{
			GreenLightOn, RedLightOn, AmberLightOn, AmberFlashing, RedFlashing
		}
	}
}
