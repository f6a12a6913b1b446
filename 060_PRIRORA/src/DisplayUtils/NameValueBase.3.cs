/*
 * Abstract base for name/value items whose long name, short name and format component are all
 * empty strings.
 */
using PRIRORA.DisplayUtils;

namespace PRIRORA.DisplayUtils
{
    internal abstract class NameValueBase : IRepresentsNameValue
    {
        protected NameValueBase()
        {
        }

        public string LongName => string.Empty;

        public string ShortName => string.Empty;

        public string FormatComponent => string.Empty;
    }
}
