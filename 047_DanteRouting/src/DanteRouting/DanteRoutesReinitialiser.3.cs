/*
 * Refreshes Dante routes whenever device terminal slot assignments change, then passes the same
 * change on to other listeners. The constructor subscribes to the slot-assignment announcer. On
 * each change, the handler first lets the base class reprocess the affected address. It then
 * forwards the event through the injected notifier, and the nested shared notifier re-raises it as
 * RoutingResourceChanged.
 */
using System;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteRoutesReinitialiser : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
	{
		private readonly IChangeOfRoutingResourceNotifier notifier;

		[ImportingConstructor]
		private DanteRoutesReinitialiser(IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer, IChangeOfRoutingResourceNotifier routingResourceNotifier) : base(DanteIoRegistry.Instance)
		{
			notifier = routingResourceNotifier;
			// The container builds one shared instance, so this subscription is made once for each
			// container.
			slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
		}

		private void OnDeviceTerminalSlotAssignmentsChanged(object sender, RegistrationEventArgs<Address> eventArgs)
		{
			// The base class handles the address before listeners are told, so subscribers react
			// only after the route configuration has been refreshed.
			HandleChangeOfRoutingResourceConfigurationAtAddress(eventArgs.Item);
			notifier.OnRoutingResourceChanged(eventArgs);
		}

		[PartCreationPolicy(CreationPolicy.Shared)]
		[Export(typeof (IChangeOfRoutingResourceNotifier))]
		private class ChangeOfRoutingResourceNotifier : IChangeOfRoutingResourceNotifier
		{
			public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

			public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
			{
				// With no subscribers attached, the null-conditional call does nothing.
				this.RoutingResourceChanged?.Invoke(this, eventArgs);
			}
		}
	}
}
