/*
 * Builds a display name by appending an object's FormatComponent to its long or short name after
 * one space. An empty component adds nothing, so ShortName "Gain" gives "Gain dB" with "dB" and
 * "Gain" with "".
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
	public static class RepresentsNameValueExtensions
	{
		public static string BuildLongNameWithFormatSuffix(this IRepresentsNameValue nameValue)
        {
            return nameValue.LongName + nameValue.ExtractAppendableFormatComponent();
        }

		public static string BuildShortNameWithFormatSuffix(this IRepresentsNameValue nameValue)
        {
            return nameValue.ShortName + nameValue.ExtractAppendableFormatComponent();
        }

		public static string ExtractAppendableFormatComponent(this IRepresentsNameValue nameValue)
        {
            var formatComponent = nameValue.FormatComponent;
            return formatComponent.Length <= 0 ? string.Empty : " " + formatComponent;
        }
	}
}
