/*
 * Reacts when a routing device loses its valid channels by removing that device's channels from
 * the routing registries. The overridden handler runs the base handling first. Then, only when
 * HasValidChannels is now false, it deregisters sources mapped from the device's TX channels and
 * destinations mapped from its RX channels. The mapping from channel to routable goes through the
 * PaneSite and AssistantHelper lookups injected at construction.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(IDanteRoutingInitComponent))]
	internal sealed class ClientSet : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
	{
		private readonly DanteIORegistry wrapperSet;

		private readonly PaneSite outputDisposed;

		private readonly AssistantHelper optionsCollection;

		private static readonly TraceSource activeManager = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

		[ImportingConstructor]
		private ClientSet(DanteIORegistry activeManager, PaneSite wrapperSet, AssistantHelper outputDisposed)
		{
			this.wrapperSet = activeManager;
			this.outputDisposed = wrapperSet;
			optionsCollection = outputDisposed;
		}

		/// <summary>
		/// Maps every channel of the device to a routable through the given function and
		/// deregisters each result. Channels whose mapping yields null are dropped by WhereNotNull
		/// before Deregister sees them, and each removal is logged.
		/// </summary>
		private static void FindDrive<TChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TChannel> deviceChannels, Func<TChannel, TRoutable> outputDisposed) where TChannel : SolteRen.Routing.Channel where TRoutable : class, IRoutable
		{
			foreach (TRoutable routable in deviceChannels.AllChannels.Select(outputDisposed).WhereNotNull<TRoutable>())
			{
				ClientSet.activeManager.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deregistering {0}.", new object[] { routable });
				registry.Deregister(routable);
			}
		}

		protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
		{
			// Base handling runs whatever the new state is. Deregistration follows only for the
			// false case, so a device that regains valid channels causes no removal here.
			base.HandleDeviceHasValidChannelsChanged(routingDevice);
			if (routingDevice.HasValidChannels)
			{
				return;
			}
			AddDeployment(routingDevice);
		}

		private void AddDeployment(RoutingDevice activeManager)
		{
			ClientSet.activeManager.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", new object[] { ((SolteRen.Routing.Device)activeManager).DebugName });
			// Sources are deregistered before destinations, and both passes cover all of the
			// device's channels, not just some of them.
			FindDrive<TxChannel, IDanteAudioSource>(wrapperSet.Sources, activeManager.DeviceTxChannels, new Func<TxChannel, IDanteAudioSource>(GenerateImage));
			FindDrive<RxChannel, IDanteAudioDest>(wrapperSet.Dests, activeManager.DeviceRxChannels, new Func<RxChannel, IDanteAudioDest>(DisposeRegistry));
		}

		private IDanteAudioSource GenerateImage(TxChannel activeManager)
		{
			return outputDisposed.FormatLine(activeManager);
		}

		private IDanteAudioDest DisposeRegistry(RxChannel activeManager)
		{
			return optionsCollection.FormatLine(activeManager);
		}
	}
}
