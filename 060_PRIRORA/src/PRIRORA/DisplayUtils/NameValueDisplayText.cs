/*
 * Holds a long and short name as display text, with the long name stored as the base Value and an
 * optional format component appended for display.
 */
namespace PRIRORA.DisplayUtils
{
	using PRIRORA.UtilsLib;


	public class NameValueDisplayText : ValueDisplayText, IRepresentsNameValue
	{
		private readonly string shortName;
		private string formatComponent = string.Empty;

		public NameValueDisplayText(string longName, string  shortName):base( longName )
		{
			PriroraAssert.Assert(longName != null);
			PriroraAssert.Assert(shortName != null);

			this.shortName = shortName;
		}

		public string LongName
		{
			get { return Value; }
		}

		public string ShortName
		{
			get { return shortName; }
		}

		public string FormatComponent
		{
			get { return formatComponent; }
			set
			{
				PriroraAssert.Assert( value != null );
				formatComponent = value;
			}
		}

		public string LongNameWithFormatComponent {
			get
			{
				// An empty component gives the bare long name with no trailing space; "Gain" with
				// "L" gives "Gain L".
				if ( FormatComponent.Length > 0 )
				{
					return LongName + " " + FormatComponent;
				}

				return LongName;
			}
		}

		/// <summary>
		/// Leaves out the base class's units suffix.
		/// </summary>
		public override string ToString()
		{
			return LongName;
		}

	}
}
