/*
 * Watches domain registration and unregistration for domains at or under the addresses the
 * rehearsal paths specifier names, and turns that activity into batched control requests. Matching
 * domains from both events go into one batcher capped at 1000 items, which hands arrays of them to
 * ProcessBatchOfRegistrationActivity; that method raises propStoreLength with the whole batch. A
 * batch does not record which of the two events each address came from.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed class ControlDictionaryGroupAttribute
    {
        private readonly Address[] watchedAddresses;

        private readonly Batcher<Address> batcher;

        public ControlDictionaryGroupAttribute(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            this.watchedAddresses = PluginAttributeGroupAttribute.CloseActivator(pathsSpecifier);

            this.batcher = new Batcher<Address>
                               ("DomainsMonitor",
                                RehearsalEnvironment.Trace,
                                ProcessBatchOfRegistrationActivity,
                                maxSize: 1000);

            RehearsalEnvironment.AllocateXmlFile.DomainRegistered += OnDomainRegistered;
            RehearsalEnvironment.AllocateXmlFile.DomainUnregistered += OnDomainUnregistered;
        }

        private bool IsWatched(Address address)
        {
            // A domain is watched if any watched address equals it or nests it; an empty watched
            // list matches nothing.
            return this.watchedAddresses.Any(s => s.EqualsOrNests(address));
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address domain = e.Item;

            if (IsWatched(domain))
            {
                this.batcher.AddData(domain);
            }
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Address domain = e.Item;

            if (IsWatched(domain))
            {
                this.batcher.AddData(domain);
            }
        }

        /// <summary>
        /// Processes a batch of registered or unregistered domains.
        /// </summary>
        /// <param name="registrations">The domains registered or unregistered.</param>
        private void ProcessBatchOfRegistrationActivity(Address[] registrations)
        {
            // A null or empty batch is traced as a warning and raises no event.
            if (registrations == null || registrations.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
                "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations",
                registrations.Length);

            OnControlRequested(new FunctionProviderGroupAttribute(registrations));
        }

        /// <summary>
        /// Event raised when control over a domain is to be exercised.
        /// </summary>
        public event EventHandler<FunctionProviderGroupAttribute> propStoreLength;

        /// <summary>
        /// Raises the <see cref="propStoreLength"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FunctionProviderGroupAttribute"/> instance containing the event data.</param>
        private void OnControlRequested(FunctionProviderGroupAttribute e)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from nulling it
            // between the check and the call.
            EventHandler<FunctionProviderGroupAttribute> handler = propStoreLength;
            if (handler != null) handler(this, e);
        }
    }
}
