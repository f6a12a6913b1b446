namespace AudioEngine
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// This interface must be implemented in order to use the Email message tab.
    /// </summary>
    public interface DirectoryHelper
    {
        #region Properties
        /// <summary>
        /// Gets or sets a list of email addresses.
        /// </summary>
        GeneratorFunction RegisterStub
        {
            // The list is exposed as the GeneratorFunction type, not as plain strings.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the monitor report delay in seconds.
        /// </summary>
        float UpdateNode
        {
            // The report delay is in seconds, as a float.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the email to queue time period.
        /// </summary>
        uint DeleteContext
        {
            // The queue period is a uint, so it cannot be negative.
            get;
            set;
        }
        #endregion Properties
    }
}
