/*
 * This is a process-wide singleton that hands out the Processor of one registered
 * IProvidesProcessor. Until RegisterProvider is called, Processor returns null.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Routing
{
    public class ProcessorProvider : IProvidesProcessor
    {
        private IProvidesProcessor provider;

        /// <summary>
        /// Singleton provider.
        /// </summary>
        public static ProcessorProvider Instance => ProcessorProvider.instance.Value;

        private ProcessorProvider()
        {
        }

        public void RegisterProvider(IProvidesProcessor provider)
        {
            // The provider is meant to be registered only once.
            PriroraAssert.Assert(this.provider == null, "Provider already set.");

            this.provider = provider;
        }

        public Processor Processor => this.provider?.Processor;

        /// <summary>
        /// Lazy creates the single instance on the first read of Instance.
        /// </summary>
        private static readonly System.Lazy<ProcessorProvider> instance = new(() => new());
    }
}
