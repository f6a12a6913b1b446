namespace PRIRORA.DisplayUtils
{
	using PRIRORA.UtilsLib;

	/// <summary>
	///   The value of the display text.
	/// </summary>
	public class ValueDisplayText
	{
		/// <summary>
		/// 	The Value.
		/// </summary>
		private readonly string value;

		/// <summary>
		/// Backing store for the <see cref="Units"/> property.
		/// </summary>
		private string units;

		/// <summary>
		/// default condition suffix to empty
		/// </summary>
		private string unitsSuffix = string.Empty;

		/// <summary>
		/// Backing store for the <see cref="SeparateUnitsWithSpace"/> option.
		/// </summary>
		private bool separateUnitsWithSpace;

		/// <summary>
		/// Initializes a new instance of the ValueDisplayText class.
		/// </summary>
		/// <param name="value"> the value param to set our property to. </param>
		public ValueDisplayText(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// Retrieves the value as a string.
		/// </summary>
		/// <value>
		/// The value as a string.
		/// </value>
		public string Value
		{
			get
			{
				return value;
			}
		}

		/// <summary>
		/// Sets or retrieves the units that the value is presented in (e.g. dB, kHz, µs, etc).
		/// </summary>
		/// <value>
		/// The display unit-of-measure.
		/// </value>
		public string Units
		{
			get
			{
				return units;
			}

			set
			{
				units = value;
			}
		}

		/// <summary>
		/// Gets or sets the units suffix to append after the value, ie percent% or .
		/// </summary>
		/// <value>
		/// The units suffix.
		/// </value>
		public string UnitsSuffix
		{
			get
			{
				return unitsSuffix;
			}

			set
			{
				unitsSuffix = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to separt the units with space or wether to concatenate .
		/// </summary>
		/// <value>
		///   <c>true</c> if separate units with space; otherwise, <c>false</c>.
		/// </value>
		public bool SeparateUnitsWithSpace
		{
			get
			{
				return separateUnitsWithSpace;
			}

			set
			{
				separateUnitsWithSpace = value;
			}
		}

		/// <summary>
		/// Returns the value followed by the units suffix.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/>.
		/// </returns>
		public override string ToString()
		{
			// The space is added even when UnitsSuffix is empty, leaving a trailing space.
			if (separateUnitsWithSpace)
			{
				return Value + " " + UnitsSuffix;
			}

			return Value + UnitsSuffix;
		}
	}
}
