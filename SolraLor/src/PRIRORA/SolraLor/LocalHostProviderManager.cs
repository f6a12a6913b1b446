using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Holds the provider of the local host that the program registers at start-up, for parts
    /// that reach it through <c>Singleton&lt;LocalHostProviderManager&gt;.Instance</c>.
    /// </summary>
    public sealed class LocalHostProviderManager
    {
        private readonly object syncRoot = new object();
        private IProvidesLocalHost localHostProvider;

        private LocalHostProviderManager()
        {
        }

        /// <summary>
        /// The registered provider; null until one is registered.
        /// </summary>
        public IProvidesLocalHost LocalHostProvider
        {
            get { lock (syncRoot) return localHostProvider; }
        }

        /// <summary>
        /// Registers the provider of the local host; a later registration replaces an earlier one.
        /// </summary>
        public void RegisterLocalHostProvider(IProvidesLocalHost provider)
        {
            PriroraAssert.Assert(provider != null, "provider != null");
            lock (syncRoot) localHostProvider = provider;
        }
    }
}
