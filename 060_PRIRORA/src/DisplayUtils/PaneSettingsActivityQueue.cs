/*
 * Abstract base implementing IRepresentsNameValue whose long name, short name and format component
 * are each always an empty string.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils.DisplayStrings;


namespace PRIRORA.DisplayUtils
{
    internal abstract class PaneSettingsActivityQueue : IRepresentsNameValue
    {
        // No initializers

        protected PaneSettingsActivityQueue() { }

        public string LongName => string.Empty;
        public string ShortName => string.Empty;
        public string FormatComponent => string.Empty;
    }
}
