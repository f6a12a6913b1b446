/*
 * Hooks the routes reinitialiser for Dante sources and destinations into device terminal slot
 * assignment changes. When the part is constructed it subscribes to the announcer. Each
 * announcement first runs the base class's per-address handling and then passes the same event
 * arguments on through the shared notifier, whose nested implementation re-raises them to its own
 * subscribers.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine.AutoAdjustment;
    using PRIRORA.SolraLor;

    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class DanteRoutesReinitialiser : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
    {
        private readonly IChangeOfRoutingResourceNotifier routingResourceNotifier;

        [ImportingConstructor]
        private DanteRoutesReinitialiser(IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer, IChangeOfRoutingResourceNotifier notifier)
            : base(DanteIoRegistry.Instance)
        {
            routingResourceNotifier = notifier;
            // The subscription is made while the part is built, so changes announced before the
            // part is constructed are not handled here.
            slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
        }

        private void OnDeviceTerminalSlotAssignmentsChanged(Object sender, RegistrationEventArgs<Address> eventArgs)
        {
            // This runs before the notification below, so notifier subscribers hear about an
            // address only after the base handling for it has returned.
            HandleChangeOfRoutingResourceConfigurationAtAddress(eventArgs.Item);
            routingResourceNotifier.OnRoutingResourceChanged(eventArgs);
        }

        [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IChangeOfRoutingResourceNotifier))]
        private class ChangeOfRoutingResourceNotifier : IChangeOfRoutingResourceNotifier
        {
            public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;
            /// <summary>
            /// With no subscribers the null-conditional call does nothing, and the notifier rather
            /// than the announcer is passed as the sender.
            /// </summary>
            public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs) => RoutingResourceChanged?.Invoke(this, eventArgs);
        }
    }
}
