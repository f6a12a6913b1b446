/*
 * Singleton front for at most one registered specification source, which sets the configuration
 * mode order and supplies the interface specification. Until RegisterProvider is called, every
 * member answers as if unsupported. The source's ready event is re-raised as
 * SpecificationBecameReady, so listeners can subscribe before any provider exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.NetworkConfig
{
    public class NicsSpecificationProvider : IProvidesNicsSpecification
    {
        private NicsSpecificationProvider()
        {
        }

        private static readonly Lazy<NicsSpecificationProvider> instance = new Lazy<NicsSpecificationProvider>(() => new NicsSpecificationProvider());

        public static NicsSpecificationProvider Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private IProvidesNicsSpecification provider;

        public void RegisterProvider(IProvidesNicsSpecification provider)
        {
            // Registering twice trips the assertion, and a null provider is ignored.
            PriroraAssert.Assert(this.provider == null, "Provider already set.");
            if (provider == null)
            {
                return;
            }
            this.provider = provider;
            this.provider.SpecificationBecameReady += OnProviderSpecificationBecameReady;
            
            bool isReady;
            // Only the readiness flag matters here. If the source is already ready, listeners are
            // told at once instead of waiting for an event that may already have passed.
            this.provider.GetSpecification(out isReady);
            if (isReady)
            {
                RaiseSpecificationBecameReady();
            }
        }

        private void OnProviderSpecificationBecameReady(object sender, EventArgs e)
        {
            RaiseSpecificationBecameReady();
        }

        public bool IsSpecificationSupported()
        {
            return provider != null;
        }

        public event EventHandler SpecificationBecameReady;

        private void RaiseSpecificationBecameReady()
        {
            SpecificationBecameReady?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
        {
            get
            {
                // Empty without a provider, so trying modes in this order would succeed with none.
                return provider == null ? Enumerable.Empty<ConfigurationMode>() : provider.ConfigurationModesInPriorityOrder;
            }
        }

        public NicsSpecification GetSpecification(out bool isReady)
        {
            if (provider == null)
            {
                isReady = false;
                // Without a provider, callers get not-ready and a null spec.
                return null;
            }
            return provider.GetSpecification(out isReady);
        }
    }
}
