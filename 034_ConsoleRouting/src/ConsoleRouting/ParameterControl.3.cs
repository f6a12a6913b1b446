/*
 * Connects route events to parameter controllers and registers the local host with the routing
 * engine. ConsoleRoutingClient, a shared MEF part, builds and registers a streaming node for the
 * local host, registers itself as a routing client, and subscribes to domain parameter changes.
 * Route made, unmade and adjusted events go to ParameterControl, which attaches, detaches or
 * refreshes controllers in both directions through one static ParameterControlManager.
 * SignalStreamerRegistration associates the DSP audio, GPI and MIDI streamers with the local host.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace ConsoleRouting
{
	internal static class ParameterControl
	{
		private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("ConsoleRouting.ParameterControl");

		/// <summary>
		/// Every method here goes through this single static manager, so the Attach, Refresh and
		/// Detach calls for a route all reach the same instance.
		/// </summary>
		private static readonly ParameterControlManager ControlManager = new ParameterControlManager();

		public static void AttachControllers(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			// Each route is handled in both directions: first controllers at the destination onto
			// parameters at the source, then the reverse. A non-OK result is only traced at
			// Information level and does not prevent the second attach.
			ParameterControlResult result = ControlManager.Attach(route.Destination.Address, route.Source);
			if (result != ParameterControlResult.OK)
			{
				TraceLog.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address, result);
			}

			result = ControlManager.Attach(route.Source.Address, route.Destination);
			if (result != ParameterControlResult.OK)
			{
				TraceLog.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address, route.Destination.Address, result);
			}
		}

		public static void RefreshControllers(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			ControlManager.Refresh(route.Destination.Address, route.Source);
			ControlManager.Refresh(route.Source.Address, route.Destination);
		}

		public static void DetachControllers(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");
			ControlManager.Detach(route.Destination.Address, route.Source);
			ControlManager.Detach(route.Source.Address, route.Destination);
		}

		public static void ReattachControllers(Route route)
		{
			PriroraAssert.Assert(route != null, "route != null");

			// Detach runs before attach so the route's controllers are rebuilt from scratch after
			// a domain's parameters change.
			DetachControllers(route);
			AttachControllers(route);
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRoutingClient))]
	internal class ConsoleRoutingClient : IRoutingClient
	{
		private readonly NetManager netManager;
		private readonly HostID clientId;

		[ImportingConstructor]
		private ConsoleRoutingClient(Router router, DynamicStreamingNode.Factory nodeFactory)
		{
			this.netManager = NetManager.Instance;
			// clientId must be assigned before Initialise, which reads ClientId when registering
			// with RoutingClientRegistry.
			this.clientId = this.netManager.LocalId;

			Initialise(router, nodeFactory);
			// The handler is subscribed only after registration, so parameter changes start being
			// handled once the client is registered.
			this.netManager.Domains.DomainParametersChanged += OnDomainParametersChanged;
		}

		private void Initialise(Router router, DynamicStreamingNode.Factory nodeFactory)
		{
			Host host = this.netManager.Domains.GetDomain(new Address(this.netManager.LocalId)) as Host;
			DynamicStreamingNode dynamicNode = nodeFactory.BuildNode(host);
			router.StreamManager.RegisterStreamingNode(dynamicNode);

			RoutingClientRegistry.Register(ClientId, this);
		}

		public HostID ClientId => clientId;

		public void HandleRouteMade(Route route) => ParameterControl.AttachControllers(route);

		/// <summary>
		/// Nothing is done here; controllers are attached in HandleRouteMade.
		/// </summary>
		public void HandleRouteInitialised(Route route)
		{
		}

		public void HandleRouteUnmade(Route route) => ParameterControl.DetachControllers(route);

		public void HandleRouteAdjusted(Route route) => ParameterControl.RefreshControllers(route);

		/// <summary>
		/// The user sees the failure as a status bar warning that names the signal, both end
		/// domains and the result's description.
		/// </summary>
		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult) =>
			StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to make {DescribeRoute(failedRoute)}: {failureResult.ToDescription()}."));

		private string DescribeRoute(Route route)
		{
			var addressString = new Func<AuthenticatedAddress, object>(LookupDomain);
			return $"{route.RoutedSignal.ToDescription()} route from {addressString(route.Source)} to {addressString(route.Destination)}";
		}

		private void OnDomainParametersChanged(object sender, ParametersEventArgs<Address> e)
		{
			Address address = e.Id;
			// Routes of this client within the changed domain, selected with IoStyle.Both, are
			// each detached and reattached.
			var routesFromHost = RouteDatabase.Instance.GetRoutesOfClient(ClientId).WithinDomain(address, IoStyle.Both);
			foreach (Route route in routesFromHost)
			{
				ParameterControl.ReattachControllers(route);
			}
		}

		private object LookupDomain(AuthenticatedAddress address)
		{
			return this.netManager.Domains.Lookup(address.Address);
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SignalStreamerRegistration : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private SignalStreamerRegistration(SignalTypeStreamerRegistry streamerRegistry, DspAudioSignalStreamer dspStreamer, GpiSignalStreamer gpiStreamer, MidiSignalStreamer midiStreamer)
		{
			HostID localId = NetManager.Instance.LocalId;

			// All three streamers are associated with the same local host ID in the shared
			// registry.
			foreach (IStreamsSignalTypes signalTypeStreamer in new IStreamsSignalTypes[]
			       {
				       dspStreamer,
				       gpiStreamer,
				       midiStreamer
			       })
			{
				streamerRegistry.AssociateStreamerWithHost(localId, signalTypeStreamer);
			}
		}
	}
}
