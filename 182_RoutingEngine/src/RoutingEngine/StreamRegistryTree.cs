/*
 * Shared MEF part that keeps a HostID-keyed collection of routing clients and dispatches route
 * events to them. Each of the five notify methods uses a cached selector to pick one member of the
 * client. It then calls NotifyClient, or NotifyClientOfFailure for failures. Both look the client
 * up by route.ClientID, return Result.UnknownClient when it is absent and throw when the selected
 * member is null. DisconnectDialog creates a new ImageTreeRegistryTree registration.
 * ExtractBuilder tests whether a route's client is, or is owned by, a given address.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Diagnostics;
using PRIRORA.SolraLor.Permissions;

namespace PRIRORA.RoutingEngine
{
#pragma warning disable 0169, 0414, 0812, 0618
/// <summary>
/// Notifies registered routing clients of route changes and creates routing registrations.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class StreamRegistryTree
{
	#region Fields

	private readonly NetManager netManager;
	private readonly PluginProviderRegistryTree routeFinder;
	/// <summary>
	/// Created with the instance and exposed as SplitStore; callers add and remove clients through
	/// it.
	/// </summary>
	private readonly ToolboxStackRegistryTree<HostID, BitmapDesignerRegistryTree> clients = new ToolboxStackRegistryTree<HostID, BitmapDesignerRegistryTree>();
	
	private static readonly SeverityTraceSource trace = DriveLayoutRegistryTree.urlList;

	/// <summary>
	/// The selectors are static and built lazily on first use. They capture nothing from the
	/// instance, so one delegate serves every instance. Concurrent first calls may each build one,
	/// and the copies behave the same.
	/// </summary>
	private static Func<BitmapDesignerRegistryTree, Func<Route, Result>> routeMadeCallback;
	private static Func<BitmapDesignerRegistryTree, Func<Route, Result>> routeUnmadeCallback;
	private static Func<BitmapDesignerRegistryTree, Func<Route, Result>> routeInitialisedCallback;
	private static Func<BitmapDesignerRegistryTree, Func<Route, Result>> routeAdjustedCallback;
	private static Func<BitmapDesignerRegistryTree, Action<Route, Result>> routeFailureCallback;    
	#endregion

	/// <summary>
	/// Initialises a new instance of the <see cref="StreamRegistryTree"/> class.
	/// </summary>
	/// <param name="netManager">An instance of <see cref="NetManager"/> providing access to permissions and domains.</param>
	/// <param name="routeFinder">The <see cref="PluginProviderRegistryTree"/> used to find the routes of new registrations.</param>
	[ImportingConstructor]
	private StreamRegistryTree([Import] NetManager netManager, [Import] PluginProviderRegistryTree routeFinder)
	{
		this.netManager = netManager;
		this.routeFinder = routeFinder;
	}

	#region Properties

	/// <summary>
	/// Gets the collection of routing clients.
	/// </summary>
	public ToolboxStackRegistryTree<HostID, BitmapDesignerRegistryTree> SplitStore
	{
		get { return clients; }
	}

	#endregion

	#region Methods

	public ImageTreeRegistryTree DisconnectDialog(Address clientAddress, Address targetAddress)
	{
		// Each call evaluates a fresh registration, so its Result reflects the permissions and
		// routes at that moment.
		return new ImageTreeRegistryTree(routeFinder, netManager, clientAddress, targetAddress);
	}

	internal Result SortForm(Route route)
	{
		// The selector turns a client into its route-made handler. The explicit name overrides
		// CallerMemberName so traces name the event rather than this method.
		return NotifyClient(route, routeMadeCallback ?? (routeMadeCallback = client => client.InsertPane), "NotifyClientOfRouteMade");
	}

	internal Result LoadWindow(Route route)
	{
		return NotifyClient(route, routeUnmadeCallback ?? (routeUnmadeCallback = client => client.QuoteOptions), "NotifyClientOfRouteUnmade");
	}

	internal Result QuoteSymbol(Route route)
	{
		return NotifyClient(route, routeInitialisedCallback ?? (routeInitialisedCallback = client => client.LoadControl), "NotifyClientOfRouteInitialised");
	}

	internal Result RebuildImage(Route route)
	{
		return NotifyClient(route, routeAdjustedCallback ?? (routeAdjustedCallback = client => client.NavigateSolution), "NotifyClientOfRouteAdjusted");
	}

	/// <summary>
	/// Unlike the other four, the failure path passes the caller-supplied failure Result to the
	/// client.
	/// </summary>
	internal Result ResolveDockingPane(Route route, Result failure)
	{
		return NotifyClientOfFailure(route, failure, routeFailureCallback ?? (routeFailureCallback = client => client.SplitStore), "NotifyClientOfFailureToMakeRoute");
	}

	/// <summary>
	/// Example: a route whose ClientID has no entry in SplitStore traces at Information and returns
	/// UnknownClient without invoking any selector.
	/// </summary>
	private Result NotifyClient(Route route, Func<BitmapDesignerRegistryTree, Func<Route, Result>> selectCallback, [CallerMemberName] string callerName = null)
	{
		var client = SplitStore.InsertPane(route.ClientID);
		if(client == null)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "{0} {1}: client is unknown.", callerName, route);
			return Result.UnknownClient;
		}
		// The delegate is bound to this particular client instance.
		var callback = selectCallback(client);
		if(callback == null)
		{
			throw new InvalidOperationException("Invalid routing client callback");
		}
		var result = callback(route);
		// Ok is traced as Verbose and any other result as Error. The client's result is returned
		// unchanged either way.
		var eventType = result == Result.Ok ? TraceEventType.Verbose : TraceEventType.Error;
		trace.TraceEvent(eventType, 0, "{0} {1}: client reported {2}.", callerName, route, result);
		return result;
	}

	private Result NotifyClientOfFailure(Route route, Result failure, Func<BitmapDesignerRegistryTree, Action<Route, Result>> selectCallback, [CallerMemberName] string callerName = null)
	{
		var client = SplitStore.InsertPane(route.ClientID);
		if(client == null)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "{0} {1}: client is unknown.", callerName, route);
			return Result.UnknownClient;
		}
		var callback = selectCallback(client);
		if(callback == null)
		{
			throw new InvalidOperationException("Invalid routing client callback");
		}
		// The callback returns nothing, so once the client is found this method reports Ok
		// regardless of the failure passed in.
		callback(route, failure);
		return Result.Ok;
	}

	/// <summary>
	/// Returns true when the client's own address equals owner. Otherwise it returns true only when
	/// GetOwnerOf yields a domain whose address equals owner; a null owner lookup gives false.
	/// Example: for client host 5 and domain D, the result is true when GetOwnerOf(Address(5))
	/// returns D.
	/// </summary>
	internal bool ExtractBuilder(Address owner, Route route)
	{
		var address = new Address(route.ClientID);
		if(address == owner)
		{
			return true;
		}
		var domain = netManager.Permissions.GetOwnerOf(address);
		return domain != null && domain.Address == owner;
	}
	#endregion
}
}
