/*
 * Watches domain registrations and unregistrations from NetManager and passes on those whose
 * address falls under one of the rehearsal path addresses. The monitored addresses are read once
 * in the constructor, so later changes to the specifier are not picked up. Both kinds of event
 * feed the same Batcher. Its ProcessBatch callback wraps each non-empty batch in a
 * ClientStackDriveConverter and raises syncObjectLength, so the event does not say which addresses
 * were added and which were removed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed class BitmapTypeDriveConverter
    {
        private readonly Address[] monitoredAddresses;
        private readonly Batcher<Address> batcher;
        public BitmapTypeDriveConverter(ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            PriroraAssert.Assert(rehearsalPathsSpecifier != null, "rehearsalPathsSpecifier is null.");
            monitoredAddresses = rehearsalPathsSpecifier.OrderResource();
            batcher = new Batcher<Address>("DomainsMonitor", RehearsalEnvironment.Trace, ProcessBatch, 1000);
            NetManager.Instance.Domains.DomainRegistered += OnDomainRegistered;
            NetManager.Instance.Domains.DomainUnregistered += OnDomainUnregistered;
        }

        /// <summary>
        /// An address counts when any monitored address EqualsOrNests it; with no monitored
        /// addresses, nothing is passed on.
        /// </summary>
        private bool IsMonitored(Address address)
        {
            return monitoredAddresses.Any(monitored => monitored.EqualsOrNests(address));
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;

            if (IsMonitored(address))
            {
                batcher.AddData(address);
            }
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;

            if (IsMonitored(address))
            {
                batcher.AddData(address);
            }
        }

        private void ProcessBatch(Address[] addresses)
        {
            // A null or empty batch is traced as a warning and raises nothing.
            if (addresses == null || addresses.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
                "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations",
                addresses.Length);

            RaiseAddressesChanged(new ClientStackDriveConverter(addresses));
        }

        public event EventHandler<ClientStackDriveConverter> syncObjectLength;

        private void RaiseAddressesChanged(ClientStackDriveConverter e)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null invocation.
            var handler = syncObjectLength;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
