/*
 * Reacts to routing activity reported by other controllers and tells the local user, through the
 * status bar and a warning trace, when routes owned by the local host were unmade or replaced. The
 * local host ID is captured once at construction, and every handler compares incoming source or
 * client IDs against it. When a Dante destination has lost its subscription, it unmakes the
 * matching dual-domain routes, then unmakes the local client's initialised routes in that domain,
 * then remakes the dual-domain routes it removed. The class is exported to MEF both as the
 * interface and as itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	///   Handles Dante routing co-ordination activity.
	/// </summary>
	[Export(typeof(IHandlesDanteNetworkRoutingActivity))]
	[Export]
	public class DanteNetworkRoutingActivityHandler : IHandlesDanteNetworkRoutingActivity
	{
		// Traces that are registered with this name can be configured in the standard registry location e.g.
		// HKEY_LOCAL_MACHINE\Software\Wow6432Node\Tracing\TracedApp.exe\DanteNetworkRoutingActivityHandler
		private static readonly SeverityTraceSource s_trace = 
			new SeverityTraceSource("DanteNetworkRoutingActivityHandler", SourceLevels.Warning);

		private readonly AggregatedDualDomainRoutesReporter m_aggregatedDualDomainRoutesReporter;
		private readonly RoutingServer m_routingServer;
		private readonly HostID m_thisSourceID;

		/// <summary>
		///   Initialises a new <see cref="DanteNetworkRoutingActivityHandler"/> instance.
		/// </summary>
		/// <param name="aggregatedDualDomainRoutesReporter">
		///   The <see cref="AggregatedDualDomainRoutesReporter"/> that is used to find
		///   dual-domain routes that may have to be removed in response to the Dante routing activity that we handle.
		/// </param>
		[ImportingConstructor]
		public DanteNetworkRoutingActivityHandler(AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter)
		{
			// The ID is read once, so every later comparison uses the local ID as it was when this
			// instance was built.
			m_thisSourceID = NetManager.Instance.LocalId;
			m_aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;
			m_routingServer = Router.Instance.RoutingServer;
		}

		void IHandlesDanteNetworkRoutingActivity.HandleRoutesUnmade(
			Dictionary<Route, Result> routesToSuccesses, HostID sourceID)
		{
			// A null dictionary is ignored without a trace or a warning.
			if (routesToSuccesses == null)
				return;

			// Not interested in routes that we have unmade ourselves.
			if (sourceID == m_thisSourceID)
				return;

			// Only routes whose ClientID is the local host are kept; the Result paired with each
			// route is never inspected, so failed unmakes are reported too.
			var locallyResponsibleRoutes = (from kvPair in routesToSuccesses where CopyCondition(kvPair) select kvPair).ToArray();

			int locallyResponsibleRoutesLength = locallyResponsibleRoutes.Length;

			// If no route is ours, nothing is shown; one route gets the single-route text, and,
			// for example, three routes get one message listing all three.
			if (locallyResponsibleRoutesLength == 0)
				return;

			// Say something.
			DisplayWarning(locallyResponsibleRoutesLength == 1
				? ReportRouteUnmade(locallyResponsibleRoutes.First().Key)
				: ReportMultipleRoutesUnmade(locallyResponsibleRoutes.Select(kvPair => kvPair.Key)));
		}

		void IHandlesDanteNetworkRoutingActivity.HandleRouteReplaced(Route replacedRoute, HostID sourceID)
		{
			// Static object.Equals catches a null route without calling any member on it.
			if (Equals(replacedRoute, null))
				return;

			// Not interested in routes that we have replaced ourselves.
			if (sourceID == m_thisSourceID)
				return;

			// Quite disinterested about any routes that are not ours
			if (replacedRoute.ClientID != m_thisSourceID)
				return;

			DisplayWarning(ReportRouteReplaced(replacedRoute));
		}

		void IHandlesDanteNetworkRoutingActivity.HandleNoSubscription(IDanteAudioDest audioDest)
		{
			// A destination that is still subscribed needs no recovery.
			if (audioDest.IsSubscribed())
				return;

			Address provisionedSubscriptionAddress;
			Address expectedSubscriptionAddress;
			audioDest.GetAddressesEquivalentToSubscription(
				s_trace, out provisionedSubscriptionAddress, out expectedSubscriptionAddress);

			// A fully masked expected address stops the handler before any route is unmade.
			if (expectedSubscriptionAddress.Equals(Address.FullyMasked))
				return;

			// ToArray fixes the list before any routes are unmade, and the same list drives the
			// remaking loop below. It holds reported dual-domain routes, re-read from the route
			// database, that use the expected address and cross that address's device.
			var makeDescendants =
				m_aggregatedDualDomainRoutesReporter.Routes
					.Select(r => RouteDatabase.Instance.GetRoute(r.Source.Address, r.Destination.Address))
					.Where(route => route.UsesAddress(expectedSubscriptionAddress) &&
						route.IsDualDomainAcrossDevice(expectedSubscriptionAddress.HostID)).ToArray();

			makeDescendants.ForEach(route => m_routingServer.UnmakeRoutes(
				route.Source.Address, route.Destination.Address, "Dante network activity"));

			// The warning is shown only if at least one of the returned results is Ok; failures
			// are only traced through the callback.
			if (m_routingServer.UnmakeInitialisedRoutesOfClientWithinDomain(
				Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID,
				expectedSubscriptionAddress, (message =>
					s_trace.TraceEvent(TraceEventType.Warning, 0, message)), 
						"HandleNoSubscription").Any(r => r.Equals(Result.Ok)))
			{
				DisplayWarning(ReportRouteReplaced(expectedSubscriptionAddress));
			}

			// Each route unmade above is made again, and each route with an Ok result raises its
			// own warning about the source address.
			foreach (var route in makeDescendants)
			{
				if (m_routingServer.MakeRoutes(
					new AddressedRoutesSpecifier(route.Source.Address, route.Destination.Address)).Any(
						r => r.Equals(Result.Ok)))
					DisplayWarning(ReportConnectionRemoved(route.Source.Address));
			}
		}

		private string ReportRouteUnmade(Route route)
		{
			return
				"One route belonging to the local host has been unmade due to Dante network activity: " +
					route.ToDecoratedString(DecoratedStringFlags.Default);
		}

		/// <summary>
		/// The route texts follow a newline and are joined with single spaces.
		/// </summary>
		private string ReportMultipleRoutesUnmade(IEnumerable<Route> routesToSuccesses)
		{
			return
				"Several routes belonging to the local host have been unmade due to Dante network activity:\n" +
					routesToSuccesses.Select(
						r => r.ToDecoratedString(DecoratedStringFlags.Default)).
						AsString(delimiter: " ");
		}

		private string ReportRouteReplaced(Route replacedRoute)
		{
			return "One route belonging to the local host has been replaced due to Dante network activity: " +
				replacedRoute.ToDecoratedString(DecoratedStringFlags.Default);
		}

		/// <summary>
		/// This overload names the device by looking up the address in the network domains.
		/// </summary>
		private string ReportRouteReplaced(Address audioDestAddress)
		{
			string devName = NetManager.Instance.Domains.Lookup(audioDestAddress).ToString();

			return "The owned route to '" + devName + "' was removed by another controller";
		}

		private string ReportConnectionRemoved(Address voiceOverIpAddress)
		{
			string devName = NetManager.Instance.Domains.Lookup(voiceOverIpAddress).ToString();

			return "Console Rx connection from '" + devName + "' " +
				"removed by another controller automatically reinstated";
		}

		private static void DisplayWarning(string message)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(message));
			s_trace.TraceEvent(TraceEventType.Warning, 0, message);
		}

		/// <summary>
		/// Only the route's owner is tested; the Result value plays no part.
		/// </summary>
		private bool CopyCondition(KeyValuePair<Route, Result> kvPair)
		{
			return kvPair.Key.ClientID == m_thisSourceID;
		}
	}
}
