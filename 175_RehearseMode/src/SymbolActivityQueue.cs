namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides notifications when domains under monitored addresses change.
    /// </summary>
    internal sealed class SymbolActivityQueue
    {
        /// <summary>
        /// The mts Addresses to monitor for changes. Not null.
        /// </summary>
        private readonly Address[] monitoredAddresses;

        /// <summary>
        /// Batches dispatcher domain change events.
        /// </summary>
        private readonly Batcher<Address> batcher;

        /// <summary>
        /// Initializes a new instance of SymbolActivityQueue.
        /// </summary>
        /// <param name="rehearsalPathsSpecifier">
        /// The assigner that determines the monitored addresses. Not null.
        /// </param>
        public SymbolActivityQueue(ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            PriroraAssert.Assert(rehearsalPathsSpecifier != null, "rehearsalPathsSpecifier is null.");
            // The monitored addresses are fixed once here; later changes to the regularities are
            // not seen by this instance.
            monitoredAddresses = rehearsalPathsSpecifier.GetSubHostAddresses();
            // Both registration and unregistration feed one batcher, so a batch mixes the two
            // kinds and does not say which happened to each address.
            batcher = new Batcher<Address>("DomainsMonitor", RehearsalEnvironment.Trace, ProcessBatch, 1000);
            // The handlers are attached to the singleton and never detached, so the singleton
            // keeps this instance alive.
            NetManager.Instance.Domains.DomainRegistered += OnDomainRegistered;
            NetManager.Instance.Domains.DomainUnregistered += OnDomainUnregistered;

        }


        #region Private methods

        /// <summary>
        /// Evaluates to true if the specified DispatcherDomain change matches any of the monitored addresses.
        /// </summary>
        /// <param name="address">
        /// The Address of the dispatcher domain that was changed.
        /// </param>
        /// <returns>
        /// True if a match is found; otherwise, false.
        /// </returns>
        private bool IsMonitored(Address address)
        {
            // A change matches when a monitored address equals it or nests it, so registrations of
            // nested sub-domains are caught as well.
            return monitoredAddresses.Any(r => r.EqualsOrNests(address));
        }

        /// <summary>
        /// Handles a dispatcher domain registration event.
        /// </summary>
        /// <param name="sender">
        /// Object that is the event sender.
        /// </param>
        /// <param name="e">
        /// Contains data about the dispatcher domain being registered.
        /// </param>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address a = e.Item;
            if (IsMonitored(a))
            {
                batcher.Add(a);
            }
        }

        /// <summary>
        /// Handles a dispatcher domain unregistration event.
        /// </summary>
        /// <param name="sender">
        /// Object that is the event sender.
        /// </param>
        /// <param name="e">
        /// Contains data about the dispatcher domain being unregistered.
        /// </param>
        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address a = e.Item;
            if (IsMonitored(a))
            {
                batcher.Add(a);
            }
        }

        /// <summary>
        /// Processes a batch of changes.
        /// </summary>
        /// <param name="addresses">
        /// The batch to be processed. Not null, may be empty.
        /// </param>
        private void ProcessBatch(Address[] addresses)
        {
            // The batcher is not assumed to hand over only non-empty batches; an empty one is
            // traced and raises no event.
            if (addresses == null || addresses.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", addresses.Length);
            OnBatchOfRegistration(new AssemblyStackActivityQueue(addresses));
        }

        #endregion

        #region WCF-bound events

        /// <summary>
        /// An observer collection on dispatcher domain change events (per batch).
        /// </summary>
        public event EventHandler<AssemblyStackActivityQueue> firstUserData;

        /// <summary>
        /// Handles a batch of registrations and de-registrations.
        /// </summary>
        /// <param name="args">
        /// Contains change data.
        /// </param>
        private void OnBatchOfRegistration(AssemblyStackActivityQueue args)
        {
            // Copying the delegate to a local avoids a race with the last subscriber leaving
            // between the null check and the call.
            EventHandler<AssemblyStackActivityQueue> changed = firstUserData;
            if (changed != null) changed(this, args);
        }

        #endregion


    }
}
