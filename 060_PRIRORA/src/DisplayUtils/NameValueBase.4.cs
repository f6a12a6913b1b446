/*
 * Provides an abstract IRepresentsNameValue base whose long name, short name and format component
 * all read as empty strings.
 */
using PRIRORA.DisplayUtils;

namespace PRIRORA.DisplayUtils
{
    internal abstract class NameValueBase : IRepresentsNameValue
    {
        protected NameValueBase()
        {
        }

        // Long display name
        public string LongName => string.Empty;

        // Short display name
        public string ShortName => string.Empty;

        public string FormatComponent => string.Empty;
    }
}
