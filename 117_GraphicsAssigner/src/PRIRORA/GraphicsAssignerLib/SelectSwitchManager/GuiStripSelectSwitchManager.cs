namespace PRIRORA.GraphicsAssignerLib.SelectSwitchManager
{
    /// <summary>
    /// SelectSwitchManager to handle the main gui strip selects
    /// </summary>
    public sealed class GuiStripSelectSwitchManager : BankSelectSwitchManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuiStripSelectSwitchManager"/> class.
        /// </summary>
        public GuiStripSelectSwitchManager()
            : base(false)
        {
        }

        /// <summary>
        /// Gets the singleton instance of this SelectSwitchManager
        /// </summary>
        public static GuiStripSelectSwitchManager Instance => Nested.instance;

        /// <summary>
        /// Creates the singleton instance, thread-safe lazy initialisation
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// The singleton instance.
            /// </summary>
            internal static readonly GuiStripSelectSwitchManager instance;

            /// <summary>
            /// Initializes static members of the <see cref="Nested"/> type.
            /// </summary>
            static Nested()
            {
                // The static constructor runs once on first use of Instance, so the CLR makes
                // creation thread-safe and lazy.
                instance = new GuiStripSelectSwitchManager();
            }
        }
    }
}
