/*
 * Abstract base implementing IRepresentsNameValue whose long name, short name and format component
 * are all empty strings.
 */
namespace PRIRORA.DisplayUtils
{
    using PRIRORA.DisplayUtils.DisplayStrings;

    internal abstract class ToolboxQueueDirectoryManager : IRepresentsNameValue
    {
        protected ToolboxQueueDirectoryManager()
        {
        }

        public string LongName => string.Empty;

        public string ShortName => string.Empty;

        public string FormatComponent => string.Empty;
    }
}
