/*
 * Turns an AssignerRegularity value into text for a path name, through two extension methods:
 * PathNameLabel gives a word-length label and PathNameShortLabel a one- or two-letter form, both
 * covering the same cases in the same order. Neither keeps state or depends on call order. Cases
 * listed without text return an empty string, and any value not listed falls through to its enum
 * name.
 */
namespace PRIRORA.NetworkTypes
{
	public static class AssignerRegularityPathNameHelper
	{
		/// <summary>
		/// Returns the long label; each primary variant repeats its plain label with a leading
		/// asterisk, so ChannelPrimaryStem gives "*Stem" where ChannelStem gives "Stem".
		/// </summary>
		public static string PathNameLabel(this AssignerRegularity regularity)
		{
			switch (regularity)
			{
				// None, Monitor and the input/output kinds further down return an empty string
				// rather than their enum name, so a caller joining labels into a path gets no text
				// for them.
				case AssignerRegularity.None:
					return string.Empty;
				case AssignerRegularity.Monitor:
					return string.Empty;
				case AssignerRegularity.ChannelOut:
					return "Ch";
				case AssignerRegularity.ChannelPrimary:
					return "*Ch";
				case AssignerRegularity.ChannelAlt:
					return "Aux";
				case AssignerRegularity.ChannelPrimaryAlt:
					return "*Aux";
				case AssignerRegularity.ChannelStem:
					return "Stem";
				case AssignerRegularity.ChannelPrimaryStem:
					return "*Stem";
				case AssignerRegularity.ChannelMaster:
					return "Master";
				case AssignerRegularity.ChannelPrimaryMaster:
					return "*Master";
				case AssignerRegularity.OutAB:
					return string.Empty;
				case AssignerRegularity.AudioInAB:
					return string.Empty;
				case AssignerRegularity.InAB:
					return string.Empty;
				case AssignerRegularity.HAout:
					return string.Empty;
				case AssignerRegularity.Builtin:
					return string.Empty;
				case AssignerRegularity.LineOutAB:
					return string.Empty;
				case AssignerRegularity.VCA:
					return "VCA";
				case AssignerRegularity.TalkMic:
					return "TB";
				case AssignerRegularity.DirectOut:
					// The long labels for DirectOut, Track, MeterTone and MeterIdent differ from
					// their enum names, so searching by label will not find the member name.
					return "Solo Channel";
				case AssignerRegularity.Matrix:
					return "Matrix";
				case AssignerRegularity.Track:
					return "Track Bus";
				case AssignerRegularity.MixMinus:
					return "Mix Minus";
				case AssignerRegularity.AFL:
					return "AFL";
				case AssignerRegularity.PFL:
					return "PFL";
				case AssignerRegularity.MeterTone:
					return "Tone Bus";
				case AssignerRegularity.MeterIdent:
					return "Ident Bus";
				default:
					// Any value not listed returns its enum member name, or its number as text if
					// it matches no named member.
					return regularity.ToString();
			}
		}

		/// <summary>
		/// Short form of PathNameLabel; the asterisk again marks primary variants, for example
		/// ChannelPrimaryAlt gives "*a".
		/// </summary>
		public static string PathNameShortLabel(this AssignerRegularity regularity)
		{
			switch (regularity)
			{
				case AssignerRegularity.None:
					return string.Empty;
				case AssignerRegularity.Monitor:
					return string.Empty;
				case AssignerRegularity.ChannelOut:
					return "c";
				case AssignerRegularity.ChannelPrimary:
					return "*c";
				case AssignerRegularity.ChannelAlt:
					return "a";
				case AssignerRegularity.ChannelPrimaryAlt:
					return "*a";
				case AssignerRegularity.ChannelStem:
					return "s";
				case AssignerRegularity.ChannelPrimaryStem:
					return "*s";
				case AssignerRegularity.ChannelMaster:
					return "m";
				case AssignerRegularity.ChannelPrimaryMaster:
					return "*m";
				case AssignerRegularity.OutAB:
					return string.Empty;
				case AssignerRegularity.AudioInAB:
					return string.Empty;
				case AssignerRegularity.InAB:
					return string.Empty;
				case AssignerRegularity.HAout:
					return string.Empty;
				case AssignerRegularity.Builtin:
					return string.Empty;
				case AssignerRegularity.LineOutAB:
					return string.Empty;
				case AssignerRegularity.VCA:
					return "v";
				case AssignerRegularity.TalkMic:
					return "t";
				case AssignerRegularity.DirectOut:
					// DirectOut shortens to "sc", following its long label Solo Channel rather
					// than the enum name.
					return "sc";
				case AssignerRegularity.Matrix:
					return "m";
				case AssignerRegularity.Track:
					return "tr";
				case AssignerRegularity.MixMinus:
					return "mm";
				case AssignerRegularity.AFL:
					return "af";
				case AssignerRegularity.PFL:
					return "pf";
				case AssignerRegularity.MeterTone:
					return "tn";
				case AssignerRegularity.MeterIdent:
					return "id";
				default:
					// The same fallback applies, so a value missing here shows its full enum name
					// even in the short form.
					return regularity.ToString();
			}
		}
	}
}
