/*
 * Listens for changes to a device's terminal-slot assignments and re-runs the base class's
 * routing-resource handling for the address in the event. It then passes the same event arguments
 * on through a shared IChangeOfRoutingResourceNotifier, so other parts can react to the change.
 * The constructor subscribes to the announcer, so handling starts once the composition container
 * creates this shared part. The nested class exports one notifier of that type, and it raises its
 * event to whoever has subscribed.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteRoutesReinitialiser : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
    {
        [ImportingConstructor]
        private DanteRoutesReinitialiser(
            DanteIORegistry routableIoRegistry,
            IAnnouncesDeviceTerminalSlotAssignmentChanges announcesDeviceTerminalSlotAssignmentChanges,
            IChangeOfRoutingResourceNotifier changeOfRoutingResourceNotifier)
            : base(routableIoRegistry)
        {
            _routingResourceNotifierInstance = changeOfRoutingResourceNotifier;
            announcesDeviceTerminalSlotAssignmentChanges.DeviceTerminalSlotAssignmentsChanged += DeviceTerminalSlotAssignmentsChanged;
        }

        /// <summary>
        /// The base class processes the address before the notification goes out, so listeners are
        /// told only after that handling has returned.
        /// </summary>
        private void DeviceTerminalSlotAssignmentsChanged(object sender, RegistrationEventArgs<Address> addressRegistrationEventArgs)
        {
            HandleChangeOfRoutingResourceConfigurationAtAddress(addressRegistrationEventArgs.Item);
	        _routingResourceNotifierInstance.OnRoutingResourceChanged(addressRegistrationEventArgs);
        }

        [Export(typeof(IChangeOfRoutingResourceNotifier)), PartCreationPolicy(CreationPolicy.Shared)]
        private class ChangeOfRoutingResourceNotifier : IChangeOfRoutingResourceNotifier
        {
	        public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

	        public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
	        {
		        // Copying the delegate to a local first means the check and the call use the same
		        // value, even if the last subscriber leaves in between.
		        var handler = RoutingResourceChanged;
		        // With no subscribers the event is null, and the change is simply not passed on.
		        if (handler != null)
			        handler(this, eventArgs);
	        }
        }

        private readonly IChangeOfRoutingResourceNotifier _routingResourceNotifierInstance;     
    }
}
