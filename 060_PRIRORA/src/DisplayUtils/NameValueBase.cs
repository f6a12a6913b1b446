/*
 * Abstract base implementing IRepresentsNameValue whose long name, short name and format component
 * each return an empty string, which derived classes inherit unchanged.
 */
using PRIRORA.DisplayUtils;

namespace PRIRORA.DisplayUtils
{
    internal abstract class NameValueBase : IRepresentsNameValue
    {
        #region constructor        
        protected NameValueBase()
        {
        }
        #endregion

        public string LongName
        {
            get { return string.Empty; }
        }

        public string ShortName
        {
            get { return string.Empty; }
        }

        public string FormatComponent
        {
            get { return string.Empty; }
        }
    }
}
