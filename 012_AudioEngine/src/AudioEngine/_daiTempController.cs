namespace AudioEngine
{
	/// <summary>
	/// Temperature alarm and warning levels, used to rate a temperature reading.
	/// </summary>
	internal class TemperatureAlarmLevels
	{
		/// <summary>
		/// Severity of a temperature reading.
		/// </summary>
		internal enum TemperatureSeverity
		{
			/// <summary>
			/// The order here is not the order of checks in GetSeverity.
			/// </summary>
			Normal,
			HighAlarm,
			HighWarning,
			LowWarning,
			LowAlarm
		}
		/// <summary>
		/// High alarm level
		/// </summary>
		private float highAlarm;

		/// <summary>
		/// High warning level
		/// </summary>
		private float highWarning;

		/// <summary>
		/// Low warning level
		/// </summary>
		private float lowWarning;

		/// <summary>
		/// Low alarm level
		/// </summary>
		private float lowAlarm;

		public TemperatureAlarmLevels()
		{
		}

		#region Properties
		/// <summary>
		/// High alarm level; a reading at or above it is a high alarm
		/// </summary>
		public float HighAlarm
		{
			get
			{
				return highAlarm;
			}
			set
			{
				highAlarm = value;
			}
		}
		/// <summary>
		/// High warning level; a reading at or above it is a high warning
		/// </summary>
		public float HighWarning
		{
			get
			{
				return highWarning;
			}
			set
			{
				highWarning = value;
			}
		}
		/// <summary>
		/// Low warning level; a reading at or below it is a low warning
		/// </summary>
		public float LowWarning
		{
			get
			{
				return lowWarning;
			}
			set
			{
				lowWarning = value;
			}
		}
		/// <summary>
		/// Low alarm level; a reading at or below it is a low alarm
		/// </summary>
		public float LowAlarm
		{
			get
			{
				return lowAlarm;
			}
			set
			{
				lowAlarm = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets severity of temperature reading based on alarm levels
		/// </summary>
		/// <param name="reading">Current temperature</param>
		/// <returns>Severity of the reading</returns>
		public TemperatureAlarmLevels.TemperatureSeverity GetSeverity(float reading)
		{
			// High levels are tested first, so if the ranges overlap a reading counts as high;
			// e.g. with HighWarning 60 and LowWarning 70, a reading of 65 is a high warning. With
			// all levels at their default 0, any reading of 0 or more is a high alarm.
			if (reading >= HighAlarm)
			{
				return TemperatureAlarmLevels.TemperatureSeverity.HighAlarm;
			}
			else if (reading >= HighWarning)
			{
				return TemperatureAlarmLevels.TemperatureSeverity.HighWarning;
			}
			else if (reading <= LowAlarm)
			{
				return TemperatureAlarmLevels.TemperatureSeverity.LowAlarm;
			}
			else if (reading <= LowWarning)
			{
				return TemperatureAlarmLevels.TemperatureSeverity.LowWarning;
			}

			return TemperatureAlarmLevels.TemperatureSeverity.Normal;
		}
		#endregion
	}
	internal class SfpStatus
	{
		#region Members
		/// <summary>
		/// State of SFP module presence
		/// </summary>
		private bool sfpPresent;
		/// <summary>
		/// RX optical power
		/// </summary>
		private float rxPwr;
		/// <summary>
		/// TX optical power
		/// </summary>
		private float txPwr;
		/// <summary>
		/// Temperature
		/// </summary>
		private float temp;
		/// <summary>
		/// SFP supply voltage
		/// </summary>
		private float vcc;
		#endregion
		#region Properties
		/// <summary>
		/// State of SFP module presence
		/// </summary>
		public bool SfpPresent
		{
			get
			{
				return sfpPresent;
			}
			set
			{
				sfpPresent = value;
			}
		}
		/// <summary>
		/// RX optical power
		/// </summary>
		public float RxPwr
		{
			get
			{
				return rxPwr;
			}
			set
			{
				rxPwr = value;
			}
		}
		/// <summary>
		/// TX optical power
		/// </summary>
		public float TxPwr
		{
			get
			{
				return txPwr;
			}
			set
			{
				txPwr = value;
			}
		}
		/// <summary>
		/// Temperature
		/// </summary>
		public float Temp
		{
			get
			{
				return temp;
			}
			set
			{
				temp = value;
			}
		}
		/// <summary>
		/// SFP supply voltage
		/// </summary>
		public float Vcc
		{
			get
			{
				return vcc;
			}
			set
			{
				vcc = value;
			}
		}
		#endregion
	}
}
