/*
 * Builds display names for an IRepresentsNameValue by appending its format component to the long
 * or short name, with a single separating space.
 */
using PRIRORA.DisplayUtils;

namespace PRIRORA.UIFramework
{
    public static class RepresentsNameValueExtensions
    {
        #region Public Static Methods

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
            string formatComponent = nameValue.FormatComponent;

            // An empty format component adds nothing, so no trailing space is left; for example,
            // short name "Temp" with format "(C)" yields "Temp (C)".
            return formatComponent.Length > 0 ? " " + formatComponent : string.Empty;
        }

        #endregion Public Static Methods
    }
}
