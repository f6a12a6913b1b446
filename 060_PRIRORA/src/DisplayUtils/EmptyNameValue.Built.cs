namespace PRIRORA.DisplayUtils
{
	using PRIRORA.DisplayUtils;


	/// <summary>
	/// Name/value holder whose names are all empty.
	/// </summary>
	internal abstract class EmptyNameValue : IRepresentsNameValue
	{
		/// <summary>
		/// Every name member returns an empty string, never null, so callers can use Length and
		/// concatenation directly.
		/// </summary>
		protected EmptyNameValue()
		{
		}

		/// <summary>
		/// Gets the long name.
		/// </summary>
		public string LongName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		public string ShortName
		{
			get { return string.Empty ; }
		}

		/// <summary>
		/// Gets the format component.
		/// </summary>
		public string FormatComponent
		{
			get { return string.Empty; }
		}

	}
}
