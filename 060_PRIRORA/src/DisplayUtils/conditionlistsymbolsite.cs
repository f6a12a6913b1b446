namespace PRIRORA.DisplayUtils
{
    using DisplayUtils_DisplayStrings = PRIRORA.DisplayUtils.DisplayStrings;

    /// <summary> A condition list symbol site. </summary>
    internal abstract class ConditionListSymbolSite : DisplayUtils_DisplayStrings.IRepresentsNameValue
    {
        /// <summary> Initialises a new instance of the ConditionListSymbolSite class. </summary>
        protected ConditionListSymbolSite()
        {
        }

        /// <summary> Gets the long name. </summary>
        /// <value> The long name. </value>
        public string LongName => string.Empty;

        /// <summary> Gets the short name. </summary>
        /// <value> The short name. </value>
        public string ShortName => string.Empty;

        /// <summary> Gets the format component. </summary>
        /// <value> The format component. </value>
        public string FormatComponent => string.Empty;
    }
}
