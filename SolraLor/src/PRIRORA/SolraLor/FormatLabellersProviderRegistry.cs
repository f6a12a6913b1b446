namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Holds the program's format labellers provider.
    /// </summary>
    public sealed class FormatLabellersProviderRegistry
    {
        private volatile IProvidesFormatLabellers m_provider;

        private FormatLabellersProviderRegistry()
        {
        }

        public static FormatLabellersProviderRegistry Instance { get; } = new FormatLabellersProviderRegistry();

        /// <summary>
        /// Registers the program's provider; a later registration replaces an earlier one.
        /// </summary>
        public void RegisterProvider(IProvidesFormatLabellers provider)
        {
            m_provider = provider;
        }
    }
}
