/*
 * Listens for domain registration and unregistration on RehearsalEnvironment.ChangeCommand and
 * keeps only addresses for which one of the client's sub-host addresses returns true from
 * EqualsOrNests. Kept addresses go into batchAddress. Batches reach ConnectNode, which raises
 * optionsCache with the batch wrapped in PageManagerSymbolSite. The sub-host address list is taken
 * once, in the constructor.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Filters out registration activity of irrelevant domains and notifies of changes
    /// </summary>
    sealed class RegistryDesignerSymbolSite
    {
        #region Private fields
        private readonly Address[] symbolSites;
        private readonly Batcher<Address> batchAddress;
        #endregion

        #region Public events
        /// <summary>
        /// Batch of registration changes of relevant domains have been processed
        /// </summary>
        public event EventHandler<PageManagerSymbolSite> optionsCache;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="client"></param>
        public RegistryDesignerSymbolSite(PRIRORA.RehearseMode.ISpecifiesRehearsalPaths client)
        {
            // Computed once; TogglePlugin rethrows NullReferenceException when a regularity has no
            // sub-host, so construction fails and no handlers are attached.
            symbolSites = RegistrySetSymbolSite.TogglePlugin(client);

            batchAddress = new Batcher<Address>("DomainsMonitor", PRIRORA.RehearseMode.RehearsalEnvironment.Trace, ConnectNode, 1 * 1000);

            PRIRORA.RehearseMode.RehearsalEnvironment.ChangeCommand.DomainRegistered += DisconnectBitmap;
            // Both subscriptions are added in the constructor, and this code never removes them.
            PRIRORA.RehearseMode.RehearsalEnvironment.ChangeCommand.DomainUnregistered += DisposeFunction;
        }
        #endregion

        #region Private methods
        private bool RebuildPath(Address address)
        {
            // An address is relevant if any sub-host address returns true from EqualsOrNests for
            // it; an empty site list makes every address irrelevant.
            return symbolSites.Any(site => site.EqualsOrNests(address));
        }

        private void DisconnectBitmap(object sender, RegistrationEventArgs<Address> e)
        {
            var subDomain = e.Item;

            if (RebuildPath(subDomain))
            {
                // Registrations and unregistrations share this one batcher, so a batch does not
                // say which kind each address was.
                batchAddress.AddData(subDomain);
            }
        }

        private void DisposeFunction(object sender, RegistrationEventArgs<Address> e)
        {
            var subDomain = e.Item;

            if (RebuildPath(subDomain))
            {
                batchAddress.AddData(subDomain);
            }
        }

        private void ConnectNode(Address[] values)
        {
            // A null or empty batch is traced as a warning, and no event is raised.
            if (values == null || values.Length == 0)
            {
                PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", values.Length);

            // The batch array is handed to PageManagerSymbolSite as it is, and subscribers can
            // only read copies of it through SaveStream.
            ChangeCommand(new PageManagerSymbolSite(values));
        }

        private void ChangeCommand(PageManagerSymbolSite e)
        {
            optionsCache?.Invoke(this, e);
        }
        #endregion
    }
}
