namespace PRIRORA.DisplayUtils
{
    #region Using Directives


    using global::PRIRORA.DisplayUtils;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    /// A representation of a name-value pair for a Command Argument 
    /// </summary>
    internal abstract class NameValueBase : IRepresentsNameValue
    {
        #region IRepresentsNameValue Members

        /// <summary>
        /// Gets the name of the command argument
        /// </summary>
        public string LongName
        {
            // All three names are always empty here, so a derived class gets empty text unless
            // these members are hidden.
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the short form of the command argument name
        /// </summary>
        public string ShortName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the combined short and long name form of the command
        /// </summary>
        public string FormatComponent
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
