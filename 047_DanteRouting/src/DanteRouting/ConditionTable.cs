/*
 * Extension helpers that answer subscription questions about audio destinations, sources and
 * routes. Most of them wrap a short-lived SubscribedDestsFinder or PathList in a using block, so
 * it is disposed once the answer is computed.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
	internal static class ConditionTable
	{
		public static bool ProcessPlugin(this IRoutingContext activeManager, Address wrapperSet, Address outputDisposed)
		{
			return (object)activeManager.Routes.GetRoute(wrapperSet, outputDisposed) != null;
		}

		/// <summary>
		/// A destination counts as subscribed when it has a receive channel whose subscription name
		/// is non-empty; a null channel or an empty name gives false.
		/// </summary>
		public static bool DisconnectNetwork(this IDanteAudioDest activeManager)
		{
			PRIRORA.DanteDotNet.Routing.RxChannel rxChannel = activeManager.RxChannel;
			return rxChannel != null && !string.IsNullOrEmpty(((SolteRen.Routing.RxChannel)rxChannel).SubscriptionName);
		}

		public static bool ReplaceControl(this IDanteAudioDest activeManager, IDanteAudioSource wrapperSet)
		{
			using (SubscribedDestsFinder finder = new SubscribedDestsFinder(wrapperSet))
			{
				return finder.DestIsSubscribedToSource(activeManager);
			}
		}

		/// <summary>
		/// The list of subscribed destinations is built eagerly, but the SelectMany is lazy.
		/// Sources are examined, and matched destinations removed from the shared list, only as the
		/// result is enumerated. Because of the removal, a destination already yielded for one
		/// source is not offered to later ones. Distinct means a repeated source is processed once.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<IDanteAudioDest> LoadCondition(this System.Collections.Generic.IEnumerable<IDanteAudioSource> activeManager, DanteIORegistry wrapperSet)
		{
			List<IDanteAudioDest> subscribedDests = wrapperSet.Dests.AllRoutables.Where<IDanteAudioDest>(dest => dest.DisconnectNetwork()).ToList();
			if (subscribedDests.Count == 0)
			{
				return System.Linq.Enumerable.Empty<IDanteAudioDest>();
			}
			return System.Linq.Enumerable.Distinct(activeManager).SelectMany<IDanteAudioSource, IDanteAudioDest>(source =>
			{
				IDanteAudioDest[] dests = subscribedDests.FormatLine(source);
				foreach (IDanteAudioDest dest in dests)
				{
					subscribedDests.Remove(dest);
				}
				return dests;
			});
		}

		/// <summary>
		/// ToArray forces the finder's results before the using block disposes the finder.
		/// </summary>
		public static IDanteAudioDest[] FormatLine(this System.Collections.Generic.IEnumerable<IDanteAudioDest> activeManager, IDanteAudioSource wrapperSet)
		{
			using (SubscribedDestsFinder finder = new SubscribedDestsFinder(wrapperSet))
			{
				return finder.FindSubscribedDests(activeManager).ToArray();
			}
		}

		public static IDanteAudioSource CheckMenu(this IDanteAudioDest activeManager, PaneSite wrapperSet, System.Diagnostics.TraceSource outputDisposed)
		{
			using (PathList pathList = new PathList(activeManager, outputDisposed))
			{
				return pathList.SplitPartitionAndDisconnectNetwork(wrapperSet);
			}
		}
	}
}
