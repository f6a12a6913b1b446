/*
 * Reacts to Dante source, destination and slot-assignment registry events by refreshing or
 * repairing local routes through Router.Instance.RoutesRefresher. The constructor hooks every
 * handler, so the subscriptions exist as soon as the container creates this shared part. All
 * handlers are static except the slot-assignment one, which relays to the imported notifier.
 * Registrations call InitialiseLocalRoutes with a text summary built by ConvertSpec, while
 * deregistrations go through OnChannelLost, which acts only for non-host addresses whose host is
 * online.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.AutoAdjustment;
using PRIRORA.RoutingEngine.IO;


namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Shared creation means one instance per container, so the registry events are subscribed once
    /// rather than once per import.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PluginDesignerDirectoryManager : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Exported as shared, so the notifier the constructor imports is the same instance that
        /// other importers in the container subscribe to.
        /// </summary>
        [Export(typeof(IChangeOfRoutingResourceNotifier)), PartCreationPolicy(CreationPolicy.Shared)]
        class GroupTokenDirectoryManager : IChangeOfRoutingResourceNotifier
        {
public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

/// <summary>
/// Raises the event with this object as sender; with no subscribers the null-conditional call does
/// nothing.
/// </summary>
public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
            {
RoutingResourceChanged?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Receives the slot-assignment changes that the constructor's announcer reports.
        /// </summary>
        readonly IChangeOfRoutingResourceNotifier routingResourceNotifier;

        [ImportingConstructor]
        PluginDesignerDirectoryManager(IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer, IChangeOfRoutingResourceNotifier resourceNotifier)
        {
            this.routingResourceNotifier = resourceNotifier;

            DanteIoRegistry.Instance.Sources.ItemsRegistered += Handle_RtBySource_RegisterByAddress;
            DanteIoRegistry.Instance.Sources.DeregisteringItem += Handle_RtBySource_UnregisterByAddress;
            DanteIoRegistry.Instance.Dests.ItemsRegistered += Handle_RtByDest_RegisterByAddress;
            DanteIoRegistry.Instance.Dests.DeregisteringItem += Handle_RtByDest_UnregisterByAddress;
            DanteAudioSlotAssignmentRegistry.Sources.ItemsRegistered += Handle_TRD_OnTerminalSlotAssignByTxSource;
            DanteAudioSlotAssignmentRegistry.Dests.ItemsRegistered += Handle_TLD_OnTerminalSlotAssignByTxDest;
            // The announcer is used only here; its changes are relayed to the notifier rather than
            // refreshing routes directly.
            slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += Handle_DeviceTerminalSlotAssignRegistry;
        }

        static void Handle_RtBySource_RegisterByAddress(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
            var addresses = e.Item.All.Select(s => s.Address);
// With an empty registration the summary is empty and InitialiseLocalRoutes still runs, unlike the
// TerminalSlot handlers, which skip empty lists.
Router.Instance.RoutesRefresher.InitialiseLocalRoutes("sources registered: " + ConvertSpec(addresses));
        }

        static void Handle_RtByDest_RegisterByAddress(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            var addresses = e.Item.All.Select(s => s.Address);
Router.Instance.RoutesRefresher.InitialiseLocalRoutes("dests registered: " + ConvertSpec(addresses));
        }

        /// <summary>
        /// Builds the summary text from the first two addresses only: their lowest common
        /// qualification picks the next field, and the range is reported over that field for all
        /// addresses. It returns empty for no addresses, or when that qualification is INVALID or 5
        /// or above. For example, if the first two addresses share up to field 2, field 3 is
        /// compared across every address.
        /// </summary>
        static string ConvertSpec(IEnumerable<Address> addresses)
        {
            // Materialises the lazy Select once so it can be both indexed and iterated again.
            var addressArray = addresses.ToArray();
            if (addressArray.Length > 1)
            {
                var commonField = Address.LowestCommonQualification(addressArray[0], addressArray[1]);
                if (commonField != DomainField.INVALID && (int)commonField < 5)
                {
                    var scope = new
                    {
                        Field = commonField + 1
                    };

                    // If any address holds ushort.MaxValue in the compared field, no range is
                    // built and only the first address is shown in brackets.
                    if (addressArray.Any(a => a[scope.Field].Equals(ushort.MaxValue)))
                    {
                        return string.Format("[{0}]", addressArray[0].ToDecoratedString());
                    }
                    else
                    {
                        // Lowest starts at the maximum and highest at zero on the first address, so
                        // both start from the first address. For values 3, 7 and 5 the summary is
                        // [3]-[7] in decorated form.
                        var lowestValue = ushort.MaxValue;
                        var lowest = Address.FullyMasked;
                        ushort highestValue = 0;
                        var highest = addressArray[0];
                        foreach (var address in addressArray)
                        {
                            if (address[scope.Field] < lowestValue)
                            {
                                lowestValue = address[scope.Field];
                                lowest = address;
                            }
                            if (address[scope.Field] > highestValue)
                            {
                                highestValue = address[scope.Field];
                                highest = address;
                            }
                        }
                        // When the lowest and highest addresses are equal, the result collapses to
                        // a single bracketed address.
                        return lowest.Equals(highest) ? string.Format("[{0}]", lowest.ToDecoratedString()) : string.Format("[{0}]-[{1}]", lowest.ToDecoratedString(), highest.ToDecoratedString());
                    }
                }
            }
            else if (addressArray.Length == 1)
            {
                // A single address is returned without brackets, and a null decorated string
                // becomes empty.
                return addressArray[0].ToDecoratedString() ?? "";
            }
            return string.Empty;
        }

        static void Handle_RtBySource_UnregisterByAddress(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioSource>> e)
        {
            OnChannelLost(e.Item.Address);
        }

        static void Handle_RtByDest_UnregisterByAddress(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            OnChannelLost(e.Item.Address);
        }

        static void OnChannelLost(Address address)
        {
            // Host ID addresses and addresses on offline hosts are ignored, so
            // HandleLossOfResourceAtAddress only sees channels lost on a reachable host.
            if (!address.IsHostID && address.IsHostOnline())
            {
                Router.Instance.RoutesRefresher.HandleLossOfResourceAtAddress(address);
            }
        }

        void Handle_DeviceTerminalSlotAssignRegistry(object sender, RegistrationEventArgs<Address> e)
        {
// Passes the same event args through unchanged, so subscribers get the original address.
routingResourceNotifier.OnRoutingResourceChanged(e);
        }

        static void Handle_TRD_OnTerminalSlotAssignByTxSource(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioSource>> e)
        {
            // Empty registrations are skipped, so they trigger no route refresh.
            if (e.Item.All.Length > 0)
            {
                var namesMap = e.Item.All.Select(s => s.Address);
Router.Instance.RoutesRefresher.InitialiseLocalRoutes("TerminalSlot sources registered: " + ConvertSpec(namesMap));
            }
        }

        static void Handle_TLD_OnTerminalSlotAssignByTxDest(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            if (e.Item.All.Length > 0)
            {
                var lastTimer = e.Item.All.Select(s => s.Address);
Router.Instance.RoutesRefresher.InitialiseLocalRoutes("TerminalSlot dests registered: " + ConvertSpec(lastTimer));
            }
        }
    }
}
