namespace PRIRORA.FrontPanel.Data.IOSetup
{
    /// <summary>
    /// Represents the different pages for the IO setup submenu
    /// </summary>
    public enum IoSetupView
    {
        /// <summary>
        /// Default page, should not be used.
        /// </summary>
        Unknown,
        /// <summary>
        /// The General settings: IO Boxes, Rear slots
        /// </summary>
        General,
        /// <summary>
        /// The Dante settings: Networks A and B, Dante Preferences
        /// </summary>
        Dante
    }
}
