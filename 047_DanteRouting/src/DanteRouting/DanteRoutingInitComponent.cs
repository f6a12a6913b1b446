/*
 * Reinitialises the Dante routes at an address whenever a device terminal slot assignment changes
 * there, then passes the change on to other listeners. The component is a shared MEF export built
 * on the generic routes reinitialiser over the Dante I/O registry. Its constructor subscribes to
 * the slot assignment announcer. Each event goes through the handler to the base reinitialiser
 * first and then to the imported change notifier. The nested class is the shared export that
 * supplies that notifier and raises its event.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using SolraLor = PRIRORA.SolraLor;
using RoutingEngine = PRIRORA.RoutingEngine;
using AutoAdjustment = PRIRORA.RoutingEngine.AutoAdjustment;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DanteRoutingInitComponent : AutoAdjustment.RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>,
        IDanteRoutingInitComponent
    {
        [ImportingConstructor]
        DanteRoutingInitComponent(IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer,
            AutoAdjustment.IChangeOfRoutingResourceNotifier changeNotifier)
            :
            base(DanteIoRegistry.Instance)
        {
            this.changeNotifier = changeNotifier;
            slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
        }

        private void OnDeviceTerminalSlotAssignmentsChanged(object sender, SolraLor.RegistrationEventArgs<SolraLor.Address> e)
        {
            // Reinitialisation runs before forwarding, so the notifier's listeners see routes
            // already adjusted for the new assignment.
            base.HandleChangeOfRoutingResourceConfigurationAtAddress(e.Item);
            changeNotifier.OnRoutingResourceChanged(e);
        }

        private readonly AutoAdjustment.IChangeOfRoutingResourceNotifier changeNotifier;

        [Export(typeof(AutoAdjustment.IChangeOfRoutingResourceNotifier))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        class ChangeOfRoutingResourceNotifier : AutoAdjustment.IChangeOfRoutingResourceNotifier
        {
            public event System.EventHandler<SolraLor.RegistrationEventArgs<SolraLor.Address>> RoutingResourceChanged;
            /// <summary>
            /// The event arguments are passed on unchanged, but the notifier itself becomes the
            /// sender.
            /// </summary>
            public void OnRoutingResourceChanged(SolraLor.RegistrationEventArgs<SolraLor.Address> eventArgs) =>
                RoutingResourceChanged?.Invoke(this, eventArgs);
        }
    }
}
