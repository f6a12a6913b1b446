/*
 * A display text pairing a long name, kept as the base Value, with a short name and an optional
 * format suffix.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings;

public class NameValueDisplayText : ValueDisplayText, IRepresentsNameValue
{
	private readonly string _shortName;
	private string _formatValueString = string.Empty;

	public NameValueDisplayText(string longName, string shortName) : base(longName)
	{
		PriroraAssert.Assert(longName != null);
		// Both names must be non-null, and FormatComponent starts empty.
		PriroraAssert.Assert(shortName != null);
		_shortName = shortName;
	}

	public string LongName => Value;

	public string ShortName => _shortName;

	public string FormatComponent
	{
		get => _formatValueString;
		set
		{
			PriroraAssert.Assert(value != null);
			_formatValueString = value;
		}
	}

	/// <summary>
	/// The separating space is added only when there is a suffix: "Gain" with "dB" gives "Gain dB",
	/// and with an empty suffix just "Gain".
	/// </summary>
	public string LongNameWithFormatComponent
	{
		get
		{
			string result;
			if (FormatComponent.Length <= 0)
			{
				result = LongName;
			}
			else
			{
				result = LongName + " " + FormatComponent;
			}

			return result;
		}
	}

	public override string ToString() => LongName;
}
