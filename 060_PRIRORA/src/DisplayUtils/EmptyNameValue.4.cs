/*
 * An abstract base whose LongName, ShortName and FormatComponent each return an empty string, so
 * derived types meet IRepresentsNameValue with blank names.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    abstract internal class EmptyNameValue : IRepresentsNameValue
    {
        protected EmptyNameValue()
        {
        }

        #region IRepresentsNameValue interface

        public string LongName
        {
            get { return (string.Empty); }
        }

        public string ShortName
        {
            get { return (string.Empty); }
        }

        public string FormatComponent
        {
            get { return (string.Empty); }
        }
        #endregion
    }
}
