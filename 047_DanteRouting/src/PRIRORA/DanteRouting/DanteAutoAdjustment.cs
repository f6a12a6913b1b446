/*
 * Reacts to changes in which Dante audio sources and destinations occupy device terminal slots.
 * The constructor subscribes to the announcer's event. Each event is first handled by the
 * inherited reinitialiser for the changed address and then passed to the shared change notifier.
 * The nested notifier is a separate MEF part that only re-raises the event, so other components
 * hear of a change after this class has acted on it.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteAutoAdjustment : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
    {
        private readonly IChangeOfRoutingResourceNotifier changeNotifier;

        [ImportingConstructor]
        private DanteAutoAdjustment(DanteIORegistry ioRegistry, IAnnouncesDeviceTerminalSlotAssignmentChanges announcer,
                                    IChangeOfRoutingResourceNotifier changeNotifier)
            : base(ioRegistry)
        {
            this.changeNotifier = changeNotifier;
            // The announcer keeps this shared instance reachable through the handler, and nothing
            // here unsubscribes.
            announcer.DeviceTerminalSlotAssignmentsChanged += DetectChange;
        }

        private void DetectChange(object sender, RegistrationEventArgs<Address> e)
        {
            // Handling comes before forwarding; swapping the two would let listeners react before
            // the inherited handling for that address has run.
            HandleChangeOfRoutingResourceConfigurationAtAddress(e.Item);

            // Forward the notification for components which need to respond.
            changeNotifier.OnRoutingResourceChanged(e);
        }

        /// <summary>
        /// Interface to allow other components to listen for changes in Dante source configuration; the change must have already
        /// been processed by <see cref="DanteAutoAdjustment"/>.
        /// </summary>
        [Export(typeof(IChangeOfRoutingResourceNotifier))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class AutoAdjustmentNotifier : IChangeOfRoutingResourceNotifier
        {
            public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

            
            public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
            {
                // The delegate is copied to a local so a handler removed on another thread between
                // the check and the call cannot cause a null invocation.
                var handler = RoutingResourceChanged;
                handler?.Invoke(this, eventArgs);
            }
        }
    }
}
