/*
 * Keeps Dante routes in step with device slot assignment changes. The constructor subscribes to
 * slot assignment announcements. Each change first reinitialises routes at the changed address
 * through the base class. It then relays the same event arguments through the injected notifier,
 * whose nested implementation re-raises them as RoutingResourceChanged.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteRoutesReinitialiser : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
	{
		[Export(typeof(IChangeOfRoutingResourceNotifier))]
		[PartCreationPolicy(CreationPolicy.Shared)]
		private class RoutingResourceChangeNotifier : IChangeOfRoutingResourceNotifier
		{
			public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;

			public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
			{
				// The null-conditional invoke lets notifications be raised with no subscribers
				// attached, without throwing.
				RoutingResourceChanged?.Invoke(this, eventArgs);
			}
		}

		private readonly IChangeOfRoutingResourceNotifier routingResourceNotifier;

		[ImportingConstructor]
		private DanteRoutesReinitialiser(IAnnouncesDeviceTerminalSlotAssignmentChanges slotAssignmentAnnouncer,
		                                 IChangeOfRoutingResourceNotifier notifier) : base(DanteIoRegistry.Instance)
		{
			routingResourceNotifier = notifier;
			// Shared creation policy gives one instance per container, so this handler is attached
			// once there and stays attached for the instance's lifetime.
			slotAssignmentAnnouncer.DeviceTerminalSlotAssignmentsChanged += OnDeviceTerminalSlotAssignmentsChanged;
		}

		private void OnDeviceTerminalSlotAssignmentsChanged(object sender, RegistrationEventArgs<Address> eventArgs)
		{
			// Routes at the address are reinitialised before RoutingResourceChanged subscribers
			// hear of the change.
			HandleChangeOfRoutingResourceConfigurationAtAddress(eventArgs.Item);
			routingResourceNotifier.OnRoutingResourceChanged(eventArgs);
		}
	}
}
