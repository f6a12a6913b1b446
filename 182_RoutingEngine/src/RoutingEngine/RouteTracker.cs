/*
 * Evaluates route permissions between a source and a target address, and forwards route
 * notifications to registered clients. SelectionCollectionPaneSite.SearchServer combines the
 * owner's permissions with the routes found for the target's redirected domain into a
 * MenuItemTreePaneSite flag value. NodeSetPaneSite.DisconnectServer calls it through EditPane with
 * its own client as source. It then turns that result, the route count and the domain's summing
 * count into a SymbolFactoryPaneSite outcome. NetworkManagerPaneSite hides inherited members
 * behind throwing accessors, and SelectionLoaderPaneSite formats decoratable items for display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Uses its owner's SelectAction, SortDockingPane and dataMap, and keeps the client registry
	/// that the three notify methods consult.
	/// </summary>
	public class SelectionCollectionPaneSite
	{
		internal SelectionCollectionPaneSite(TeltanexAttributePaneSite owner)
		{
			this.owner = owner;
		}

		public ImageLayoutPaneSite<HostID, BuilderSettingsPaneSite> DetachMenu
		{
			get { return clients; }
		}

		/// <summary>
		/// permission stays null on every return before the ordering step, so callers should read
		/// it only after checking the result; routes is always assigned, even when the result is
		/// childHandler.
		/// </summary>
		internal MenuItemTreePaneSite SearchServer(Address source, Address target, out Permission permission, out Route[] routes)
		{
			// Routes are looked up under the redirected domain's address, while permissions are
			// matched against target itself.
			Domain ownerDomain = this.owner.SelectAction.Domains.Redirector.GetRedirectedDomain(target);
			routes = this.owner.SortDockingPane.PrintGroup(ownerDomain.Address).ToArray();

			permission = null;

			Permission[] allRelevantPermissions = this.owner.SelectAction.Permissions.TargetingDomainsWithin(target).ToArray();
			// When no permission targets anything within target, the result is childHandler and
			// permission stays null.
			if (allRelevantPermissions.Length == 0)
			{
				return MenuItemTreePaneSite.childHandler;
			}

			// A DisableNode result that carries userDataAvailable is returned as it is, before any
			// filtering by source.
			MenuItemTreePaneSite checkState = ClientAttributePaneSite.DisableNode(allRelevantPermissions, source);
			if (checkState.HasFlag(MenuItemTreePaneSite.userDataAvailable))
			{
				return checkState;
			}

			Permission[] relevantPermissions = allRelevantPermissions.ApplyingTo(source).ToArray();

			if (relevantPermissions.Length == 0)
			{
				return MenuItemTreePaneSite.childHandler;
			}

			// Of the permissions that apply to source, the first in OrderByDomain order supplies
			// the owner level and priority used below.
			permission = relevantPermissions.OrderByDomain().First();

			// With no routes there is nothing to combine, so only sessionPosition is reported.
			if (routes.Length == 0)
			{
				return MenuItemTreePaneSite.sessionPosition;
			}

			MenuItemTreePaneSite output = MenuItemTreePaneSite.sessionPosition;

			// Client-level permissions and the routes they cover are computed once, because both
			// owner-level cases test them.
			Permission[] relevantClientPermissions = allRelevantPermissions.WithOwnerLevel(OwnerLevel.Client).ToArray();
			Route[] relevantClientRoutes = ClientAttributePaneSite.CloseConfig(routes, relevantClientPermissions).ToArray();

			Permission[] relevantServerPermissions = allRelevantPermissions.WithOwnerLevel(OwnerLevel.Server).ToArray();

			switch (permission.OwnerLevel)
			{
				case OwnerLevel.Server:
					// A server-level winner gains idInstance and nameHandle only when some route
					// is covered by a MonitorOnly server permission.
					if (ClientAttributePaneSite.CloseConfig(routes, relevantServerPermissions.WithPriority(Priority.MonitorOnly)).Any())
						output |= MenuItemTreePaneSite.idInstance | MenuItemTreePaneSite.nameHandle;

					if (relevantClientPermissions.Length != 0 && relevantClientRoutes.Length != 0)
						output |= MenuItemTreePaneSite.containerInstance;

					return output;

				case OwnerLevel.Client:
					// For a client-level winner, any covering server permission, whatever its
					// priority, adds nameHandle.
					if (ClientAttributePaneSite.CloseConfig(routes, relevantServerPermissions).Any())
						output |= MenuItemTreePaneSite.nameHandle;
					if (relevantClientPermissions.Length != 0 && relevantClientRoutes.Length != 0)
					{
						// Only High and MonitorOnly add flags here; any other priority leaves
						// output as sessionPosition plus any nameHandle.
						switch (permission.Priority)
						{
							case Priority.High:
								if (ClientAttributePaneSite.CloseConfig(relevantClientRoutes, relevantClientPermissions.WithPriority(Priority.MonitorOnly)).Any())
								output |= MenuItemTreePaneSite.idInstance | MenuItemTreePaneSite.containerInstance;
								break;

							case Priority.MonitorOnly:
								output |= MenuItemTreePaneSite.containerInstance;
								break;
						}
					}

					return output;

				default:
					// Owner levels other than Server and Client report childHandler.
					return MenuItemTreePaneSite.childHandler;
			}
		}

		private readonly TeltanexAttributePaneSite owner;

		private readonly ImageLayoutPaneSite<HostID, BuilderSettingsPaneSite> clients = new ImageLayoutPaneSite<HostID, BuilderSettingsPaneSite>();

		/// <summary>
		/// Finds the route's client by ClientID. An unknown client is logged as an error and yields
		/// childHandler without calling anything. The client's reply is logged as Verbose when it
		/// is currentOptions and as Error otherwise.
		/// </summary>
		internal SymbolFactoryPaneSite OrderDisk(Route route)
		{
			BuilderSettingsPaneSite client = this.DetachMenu.RebuildStore(route.ClientID);

			if (client == null)
			{
				this.owner.dataMap.TraceEvent(TraceEventType.Error, 0, "NotifyClientOfRouteMade({0}): client is unknown.", route);
				
				return SymbolFactoryPaneSite.childHandler;
			}

			SymbolFactoryPaneSite result = client.DetachMenu(route);

			this.owner.dataMap.TraceEvent(result == SymbolFactoryPaneSite.currentOptions ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteMade({0}): client reported {1}.", route, result);

			return result;
		}

		/// <summary>
		/// Uses the same lookup and logging as OrderDisk, but forwards to the client's
		/// SearchServer.
		/// </summary>
		internal SymbolFactoryPaneSite RebuildStore(Route route)
		{
			BuilderSettingsPaneSite client = this.DetachMenu.RebuildStore(route.ClientID);

			if (client == null)
			{
				this.owner.dataMap.TraceEvent(TraceEventType.Error, 0, "NotifyClientOfRouteUnmade({0}): client is unknown.", route);
				
				return SymbolFactoryPaneSite.childHandler;
			}

			SymbolFactoryPaneSite result = client.SearchServer(route);

			this.owner.dataMap.TraceEvent(result == SymbolFactoryPaneSite.currentOptions ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteUnmade({0}): client reported {1}.", route, result);

			return result;
		}

		/// <summary>
		/// Uses the same lookup and logging as OrderDisk, but forwards to the client's OrderDisk.
		/// </summary>
		internal SymbolFactoryPaneSite AttachAssistant(Route route)
		{
			BuilderSettingsPaneSite client = this.DetachMenu.RebuildStore(route.ClientID);

			if (client == null)
			{
				this.owner.dataMap.TraceEvent(TraceEventType.Error, 0, "NotifyClientOfRouteAdjusted({0}): client is unknown.", route);
				
				return SymbolFactoryPaneSite.childHandler;
			}

			SymbolFactoryPaneSite result = client.OrderDisk(route);

			this.owner.dataMap.TraceEvent(result == SymbolFactoryPaneSite.currentOptions ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteAdjusted({0}): client reported {1}", route, result);

			return result;
		}

		/// <summary>
		/// Returns true when the route's client address is address itself, or when the owner domain
		/// of that client address sits at address; a null owner gives false.
		/// </summary>
		internal bool DisconnectServer(Address address, Route route)
		{
			Address clientAddress = new Address(route.ClientID);

			if (clientAddress == address)
				return true;

			Domain localDomain = this.owner.SelectAction.GetOwnerOf(clientAddress);
			
			return localDomain != null && localDomain.Address == address;
		}
	}

	class NodeSetPaneSite : EditorInfoPaneSite
	{
		/// <summary>
		/// The router addresses are passed to DisableNode as soon as base construction finishes.
		/// </summary>
		public NodeSetPaneSite(TeltanexAttributePaneSite managesNetwork, HostID callerClientID, IEnumerable<Address> routersWhoseRoutesShouldBeMade)
			: base(callerClientID, managesNetwork)
		{
			DisableNode(routersWhoseRoutesShouldBeMade);
		}

		protected override SymbolFactoryPaneSite DisconnectServer(Address addressToDoManipsOn)
		{
			Domain domain = this.AttachContext.SelectAction.GetDomain(addressToDoManipsOn);

			// An unknown address is logged at Information level and reported as userDataAvailable.
			if (domain == null)
			{
				AttachContext.dataMap.TraceEvent(TraceEventType.Information, 0, "'{0}' is unknown", addressToDoManipsOn);
				return SymbolFactoryPaneSite.userDataAvailable;
			}
			
			// An offline domain only produces a warning, and evaluation continues.
			if (domain.NetStatus != NetworkStatus.Online)
			{
				AttachContext.dataMap.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", domain);
			}

			// This operation's Client is the source; permission and allRoutes are used below only
			// when sessionPosition is set.
			MenuItemTreePaneSite persistSubscriptionSetting = this.AttachContext.EditPane.SearchServer(new Address(Client), addressToDoManipsOn, out Permission permission, out Route[] allRoutes);

			if (!persistSubscriptionSetting.HasFlag(MenuItemTreePaneSite.sessionPosition))
				return SymbolFactoryPaneSite.namesList;

			return UncheckAddin(domain, permission, (uint)allRoutes.Length);
		}

		/// <summary>
		/// Decides the outcome from summing support, route count and the winning permission. For
		/// example, 2 routes against a SummingCount of 3 gives 2 &lt; 3, so currentOptions. With 3
		/// routes, a High permission at Client level gives reasonPosition.
		/// </summary>
		private SymbolFactoryPaneSite UncheckAddin(Domain domain, Permission permission, uint counted)
		{
			ISumsSignals summedDomain = domain as ISumsSignals;

			if (summedDomain == null)
			{
				AttachContext.dataMap.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain);
				// A domain that does not implement ISumsSignals yields idMap.
				return SymbolFactoryPaneSite.idMap;
			}

			uint summingCount = summedDomain.SummingCount;

			if (counted < summingCount)
			{
				AttachContext.dataMap.TraceEvent(TraceEventType.Verbose, 0, "'{0}' does not support summing.", domain);
				return SymbolFactoryPaneSite.currentOptions;
			}
						
			// Unrestricted yields currentOptions at any owner level, and High at Server level
			// yields namesList. Every other listed pair yields reasonPosition, and unlisted enum
			// values throw ArgumentOutOfRangeException.
			switch (permission.Priority)
			{
				case Priority.High:
					switch (permission.OwnerLevel)
					{
						case OwnerLevel.Server:
							return SymbolFactoryPaneSite.namesList; // Makes no sense, but let's not trip up client.

						case OwnerLevel.Client:
							return SymbolFactoryPaneSite.reasonPosition;

						default:
							throw new ArgumentOutOfRangeException();
					}

				case Priority.MonitorOnly:
					switch (permission.OwnerLevel)
					{
						case OwnerLevel.Server:
							return SymbolFactoryPaneSite.reasonPosition;

						case OwnerLevel.Client: // Client has no access to routes locally, so only managed wins.
							return SymbolFactoryPaneSite.reasonPosition;

						default:
							throw new ArgumentOutOfRangeException();
					}

				case Priority.Unrestricted:
					return SymbolFactoryPaneSite.currentOptions;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Through a reference of this type, dataMap, EnableAction, SelectAction, NavigateNode and
	/// EditPane throw NotSupportedException, and subclasses must supply ChangeProject and
	/// SortDockingPane. Through a base-type reference the inherited members are still used, because
	/// new hides them rather than overriding them.
	/// </summary>
	internal abstract class NetworkManagerPaneSite : TeltanexAttributePaneSite
	{
		public new PRIRORA.Severity.SeverityTraceSource dataMap
		{
			get { throw new NotSupportedException(); }
		}

		public new PRIRORA.CmdInterp.AddinType EnableAction
		{
			get { throw new NotSupportedException(); }
		}

		public new PRIRORA.SolraLor.NetManager SelectAction
		{
			get { throw new NotSupportedException(); }
		}

		public new abstract PRIRORA.SolraLor.HostID ChangeProject { get; }

		public new DiskSettingsPaneSite NavigateNode
		{
			get { throw new NotSupportedException(); }
		}

		public new abstract ProcessScopePaneSite SortDockingPane { get; }

		public new SelectionCollectionPaneSite EditPane
		{
			get { throw new NotSupportedException(); }
		}
	}

	internal static class SelectionLoaderPaneSite
	{
		/// <summary>
		/// A null network falls back to plain ToString; otherwise the item is decorated as seen
		/// from that network. Because this is an extension method, it can be called on a null
		/// network reference.
		/// </summary>
		public static string LoadMenuItem(this IManagesNetwork network, INetDecoratable item)
		{
			return network == null 
				? item.ToString()
				: item.ToDecoratedString(network, DecoratedStringFlags.AsSeenFrom);
		}

		/// <summary>
		/// Returns cachedText when it is non-null. Otherwise it computes the same text as the other
		/// overload and stores it in cachedText, so later calls reuse it even if network differs.
		/// </summary>
		public static string LoadMenuItem(this IManagesNetwork network, INetDecoratable item, ref String cachedText)
		{
			return cachedText ?? (cachedText = network == null
				? item.ToString()
				: item.ToDecoratedString(network, DecoratedStringFlags.AsSeenFrom));
		}
	}
}
