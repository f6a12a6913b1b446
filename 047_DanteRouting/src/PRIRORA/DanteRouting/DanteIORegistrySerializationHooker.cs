/*
 * Connects the Dante I/O registry and the slot-assignment registries to the router's route
 * refresher. When sources or destinations are registered, it builds a short text describing the
 * affected addresses and asks the refresher to reinitialise local routes. When one is about to be
 * deregistered, it reports a loss of resource for that address. Changes to terminal slot
 * assignments are passed on to the shared routing-resource notifier. All subscriptions are made
 * once in the constructor, and the Shared creation policy keeps a single instance holding them.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.AutoAdjustment;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class DanteIORegistrySerializationHooker : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Used only to pass on slot-assignment change events.
        /// </summary>
        readonly IChangeOfRoutingResourceNotifier routingResourceNotifier;
        [ImportingConstructor]
        private DanteIORegistrySerializationHooker(
            IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer,
            IChangeOfRoutingResourceNotifier resourceNotifier)
        {
            routingResourceNotifier = resourceNotifier;

            // The hooks take effect only once MEF constructs this part, so the constructor itself
            // is the whole initialisation step.
            DanteIoRegistry.Instance.Sources.ItemsRegistered += OnSourcesRegistered;
            DanteIoRegistry.Instance.Sources.DeregisteringItem += OnDeregisteringSource;
            DanteIoRegistry.Instance.Dests.ItemsRegistered += OnDestsRegistered;
            DanteIoRegistry.Instance.Dests.DeregisteringItem += OnDeregisteringDest;

            DanteAudioSlotAssignmentRegistry.Sources.ItemsRegistered += OnSlotAssignmentSourcesRegistered;
            DanteAudioSlotAssignmentRegistry.Dests.ItemsRegistered += OnSlotAssignmentDestsRegistered;
            slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
        }

        static void OnSourcesRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
            var addresses = e.Item.All.Select<AddressedRoutable<IDanteAudioSource>, Address>(routable => routable.Address);
            Router.Instance.RoutesRefresher.InitialiseLocalRoutes("sources registered: " + DescribeAddresses(addresses));
        }
        static void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            var addresses = e.Item.All.Select<AddressedRoutable<IDanteAudioDest>, Address>(routable => routable.Address);
            Router.Instance.RoutesRefresher.InitialiseLocalRoutes("dests registered: " + DescribeAddresses(addresses));
        }

        /// <summary>
        /// With two or more addresses, the lowest common qualification of the first two picks the
        /// domain field; the field after it is the one expected to vary. The result is that field's
        /// lowest-to-highest range. For example, if that field holds 3, 7 and 5, the result is
        /// "[addr with 3]-[addr with 7]". One address gives its bare decorated text. An empty list,
        /// or a common field that is None or past InterfaceSetID, gives an empty string.
        /// </summary>
        static string DescribeAddresses(System.Collections.Generic.IEnumerable<Address> addressList)
        {
            Address[] addresses = addressList.ToArray();

            if (addresses.Length > 1)
            {
                DomainField primary = Address.LowestCommonQualification(addresses[0], addresses[1]);
                if (primary != DomainField.None && primary <= DomainField.InterfaceSetID)
                {
                    DomainField part = primary + 1;

                    // When any address has ushort.MaxValue in the varying field, no range is built
                    // and only the first address is shown.
                    if (addresses.Any(address => address[part].Equals(ushort.MaxValue)))
                    {
                        return "[" + addresses[0].ToDecoratedString() + "]";
                    }

                    ushort lowest = ushort.MaxValue, highest = 0;
                    // The check above ensures every value is below MaxValue, so lowestAddr is
                    // always replaced. highestAddr starts as the first address so that a field of
                    // all zeros still has an upper end.
                    Address lowestAddr = Address.FullyMasked, highestAddr = addresses[0];
                    
                    foreach (Address addr in addresses)
                    {
                        if (addr[part] < lowest) { lowest = addr[part]; lowestAddr = addr; }
                        if (addr[part] > highest) { highest = addr[part]; highestAddr = addr; }
                    }

                    // The two ends are equal when every address shares the same value in the
                    // varying field; this yields a single bracketed address.
                    if (lowestAddr.Equals(highestAddr))
                    {
                        return string.Format("[{0}]", lowestAddr.ToDecoratedString());
                    }
                    else
                    {
                        return "[" + lowestAddr.ToDecoratedString() + "]-[" + highestAddr.ToDecoratedString() + "]";
                    }
                }
            }
            else if (addresses.Length == 1)
            {
                return addresses[0].ToDecoratedString() ?? "";
            }
            return String.Empty;
        }

        private static void OnDeregisteringSource(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> e)
        {
            HandleLossOfResource(e.Item.Address);
        }
        private static void OnDeregisteringDest(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            HandleLossOfResource(e.Item.Address);
        }

        private static void HandleLossOfResource(Address address)
        {
            // Host-ID addresses, and addresses whose host is offline, are skipped, so only
            // resources on reachable hosts trigger loss handling.
            if (!address.IsHostID && address.IsHostOnline())
            {
                Router.Instance.RoutesRefresher.HandleLossOfResourceAtAddress(address);
            }
        }

        private void OnDeviceTerminalSlotAssignmentsChanged(object sender, RegistrationEventArgs<Address> e)
        {
            this.routingResourceNotifier.OnRoutingResourceChanged(e);
        }

        static void OnSlotAssignmentSourcesRegistered(object sender,
            RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
            // Empty registrations are ignored here, so an empty slot-assignment batch does not
            // reinitialise routes.
            if(e.Item.All.Length > 0)
            {
                var addresses = e.Item.All.Select<AddressedRoutable<IDanteAudioSource>, Address>(routable => routable.Address);
                Router.Instance.RoutesRefresher.InitialiseLocalRoutes("TerminalSlot sources registered: " + DescribeAddresses(addresses));
            }
        }

        static void OnSlotAssignmentDestsRegistered(object sender,
            RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            if(e.Item.All.Length > 0)
            {
                var addresses = e.Item.All.Select<AddressedRoutable<IDanteAudioDest>, Address>(routable => routable.Address);
                Router.Instance.RoutesRefresher.InitialiseLocalRoutes("TerminalSlot dests registered: " + DescribeAddresses(addresses));
            }
        }

        /// <summary>
        /// Exported as a shared part, so the constructor's imported notifier is the same instance
        /// that other importers subscribe to.
        /// </summary>
        [Export(typeof(IChangeOfRoutingResourceNotifier))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class RoutingResourceChangeNotifier : IChangeOfRoutingResourceNotifier
        {
            public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

            public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
            {
                // The null-conditional call means raising with no subscribers does nothing.
                this.RoutingResourceChanged?.Invoke(this, eventArgs);
            }
        }
    }
}
