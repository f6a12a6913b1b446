namespace AudioEngine
{
	/// <summary>
	/// A utility class that encapsulates the clock settings of the AudioEngine
	/// </summary>
	internal class WindowTable
	{
		/// <summary>
		/// Any negative value here marks a field as unset. The flag properties below test only for
		/// this exact value.
		/// </summary>
		const int FIELD_NOT_SET = -1;

		//The int variables at the start are set to a negative value to signify that that variable has not been set.

		int clockSource = FIELD_NOT_SET;
		int clockMadiInput = FIELD_NOT_SET;
		int clockBlacklightInput = FIELD_NOT_SET;
		int clockOcpInput = FIELD_NOT_SET;
		int clockVideoFormat = FIELD_NOT_SET;
		int madiOnBlacklightInput = FIELD_NOT_SET;

		public int ClockSource
		{
			get { return clockSource; }
			set { clockSource = value; }
		}

		public int ClockMadiInput
		{
			get { return clockMadiInput; }
			set { clockMadiInput = value; }
		}

		public int ClockBlacklightInput
		{
			get { return clockBlacklightInput; }
			set { clockBlacklightInput = value; }
		}

		public int ClockOcpInput
		{
			get { return clockOcpInput; }
			set { clockOcpInput = value; }
		}

		public int ClockVideoFormat
		{
			get { return clockVideoFormat; }
			set { clockVideoFormat = value; }
		}

		public int MadiOnBlacklightInput
		{
			get { return madiOnBlacklightInput; }
			set { madiOnBlacklightInput = value; }
		}

		/// <summary>
		/// Each of the following flags is true once the matching field has been given any value
		/// other than -1.
		/// </summary>
		public bool DeleteStub
		{
			get
			{
				return ClockSource != FIELD_NOT_SET;
			}
		}

		public bool ClosePartition
		{
			get
			{
				return ClockMadiInput != FIELD_NOT_SET;
			}
		}

		public bool IncreasePlugin
		{
			get
			{
				return ClockBlacklightInput != FIELD_NOT_SET;
			}
		}

		public bool ClearView
		{
			get
			{
				return ClockOcpInput != FIELD_NOT_SET;
			}
		}

		public bool ClearStore
		{
			get
			{
				return ClockVideoFormat != FIELD_NOT_SET;
			}
		}

		public bool CloneView
		{
			get
			{
				return MadiOnBlacklightInput != FIELD_NOT_SET;
			}
		}
	}
}
