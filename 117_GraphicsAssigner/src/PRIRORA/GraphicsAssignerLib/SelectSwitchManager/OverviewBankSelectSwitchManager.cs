namespace PRIRORA.GraphicsAssignerLib.SelectSwitchManager
{
    /// <summary>
    /// A SelectSwitchManager singleton for the Overview bank
    /// </summary>
    public sealed class OverviewBankSelectSwitchManager : BankSelectSwitchManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewBankSelectSwitchManager"/> class.
        /// </summary>
        public OverviewBankSelectSwitchManager()
            : base(true)
        {
        }

        /// <summary>
        /// Gets the singleton instance of this SelectSwitchManager
        /// </summary>
        public static OverviewBankSelectSwitchManager Instance => Nested.instance;

        /// <summary>
        /// Thread safe singleton lazy initialisation
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// The singleton instance.
            /// </summary>
            internal static readonly OverviewBankSelectSwitchManager instance;

            /// <summary>
            /// Initializes static members of the <see cref="Nested"/> type.
            /// </summary>
            static Nested()
            {
                // The static constructor runs once on first use of Instance, so the CLR makes
                // creation thread-safe and lazy.
                instance = new OverviewBankSelectSwitchManager();
            }
        }
    }
}
