/*
 * Filters global domain registrations and de-registrations down to those at or beneath a fixed set
 * of watched addresses and delivers them in batches. The watched paths are computed once from the
 * specifier in the constructor. Both registry events feed the same Batcher, so a delivered batch
 * mixes registrations and de-registrations without marking which is which. ProcessBatch, the
 * batcher's callback, wraps each non-empty batch in a ResourceTableConditionInfo and raises
 * outputDisposed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Watches domain registrations/de-registrations under the rehearsal paths
    /// and reports them in batches.
    /// </summary>
    internal sealed class StoreSettingsConditionInfo
    {

        private readonly Address[] watchedPaths;


        private readonly Batcher<Address> batcher;

        public StoreSettingsConditionInfo(ISpecifiesRehearsalPaths specifier)
        {
            this.watchedPaths = PluginListConditionInfo.ProcessPlugin(specifier);
            this.batcher = new Batcher<Address>("DomainsMonitor", RehearsalEnvironment.Trace, this.ProcessBatch, 1000);
            RehearsalEnvironment.CheckSelection.DomainRegistered += this.OnDomainRegistered;
            RehearsalEnvironment.CheckSelection.DomainUnregistered += this.OnDomainUnregistered;
        }

        #region Domain has interest

        private bool IsOfInterest(Address address)
        {
            // An address matches when any watched path equals it or nests it, and with no watched
            // paths nothing is ever batched.
            return this.watchedPaths.Any(p => p.EqualsOrNests(address));
        }

        #endregion

        #region ( Batched registration activity )


        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address f = e.Item;
            if (this.IsOfInterest(f))
                this.batcher.AddData(f);
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address f = e.Item;
            if (this.IsOfInterest(f))
                this.batcher.AddData(f);
        }


        private void ProcessBatch(Address[] batch)
        {
            // A null or empty batch is only traced as a warning, so subscribers never receive an
            // empty event.
            if (batch == null || batch.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations",
                batch.Length);

            var arg = new ResourceTableConditionInfo(batch);

            this.RaiseBatchedActivity(arg);
        }

        #region ( Batch of host activity event )

        public event EventHandler<ResourceTableConditionInfo> outputDisposed;

        private void RaiseBatchedActivity(ResourceTableConditionInfo args)
        {
            // The handler is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler<ResourceTableConditionInfo> batchedActivity = this.outputDisposed;
            if (batchedActivity != null)
            {
                batchedActivity(this, args);
            }
        }

        #endregion

        #endregion
    }
}
