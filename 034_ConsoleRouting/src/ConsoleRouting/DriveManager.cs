/*
 * Composable parts for the console routing server, wired through constructor imports. A routing
 * client passes route events for the local host to a converter, rechecks its routes when a
 * domain's parameters change and reports failed route attempts on the status bar. Bootstrap parts
 * register the DSP, GPI and MIDI streamers for the local host and add every imported command to
 * the command level. Unmaking a route is inhibited while either end is locked down. The LOCKDOWN
 * command resolves a domain, then sets or clears a diagnostic lockdown token through TreeNodeInfo
 * or prints lockdown tables through ConnectionInfo.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.Diagnostics;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using CmdInterp = PRIRORA.CmdInterp;
using Lockdown = PRIRORA.ConsoleRouting.Lockdown;

namespace ConsoleRouting
{
	[Export(typeof(EditorSet))]
	sealed class EditorSet
	{
		[ImportingConstructor]
		EditorSet([Import]NetManager domains, [Import]DynamicStreamingNode.Factory nodeFactory)
		{
			// The local host's domain is looked up by LocalID, and the `as Host` cast gives null
			// when that domain is not a Host, so BuildNode can receive null.
			var route = domains.Domains.GetDomain(new Address(domains.LocalID)) as Host;
			_networkNode = nodeFactory.BuildNode(route);
		}

		/// <summary>
		/// Returns the node built once in the constructor, so every read gets the same instance.
		/// </summary>
		public DynamicStreamingNode DisconnectNetwork => _networkNode;

		readonly DynamicStreamingNode _networkNode;
	}

	[Export(typeof(IRoutingClient))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class DriveManager : IRoutingClient
	{
		[ImportingConstructor]
		DriveManager(NetManager domains, RouteDatabase routes, TeltanexConverter extensions)
		{
			_domains = domains;
			_clientId = domains.LocalID;
			_routes = routes;
			_extensions = extensions;

			// From construction on, a parameter change in any domain makes CheckMenu recheck this
			// client's routes in that domain.
			domains.Domains.DomainParametersChanged += CheckMenu;
		}

		public HostID ClientID => _clientId;

		/// <summary>
		/// Each route callback passes the route to a different converter method and reports OK
		/// whatever that method does.
		/// </summary>
		public Result HandleRouteMade(Route route)
		{
			_extensions.ReplaceControl(route);
			return Result.OK;
		}

		public Result HandleRouteInitialised(Route route) => Result.OK;

		public Result HandleRouteUnmade(Route route)
		{
			_extensions.FormatLine(route);
			return Result.OK;
		}

		public Result HandleRouteAdjusted(Route route)
		{
			_extensions.LoadCondition(route);
			return Result.OK;
		}

		/// <summary>
		/// Example message: "Failed to make &lt;signal&gt; route from &lt;source&gt; to
		/// &lt;destination&gt;: &lt;result description&gt;."
		/// </summary>
		public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
			=> PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to make {0}: {1}.",
				FormatLine(failedRoute), failureResult.ToDescription())));

		string FormatLine(Route route)
		{
			// The method group becomes a Func so both endpoints go through the same domain lookup;
			// the object result is turned into text by string.Format.
			Func<PRIRORA.SolraLor.Permissions.AuthenticatedAddress, object> getDomainNameString = NavigateLine;

			return string.Format("{0} route from {1} to {2}",
				route.RoutedSignal.ToDescription(), getDomainNameString(route.Source), getDomainNameString(route.Destination));
		}

		/// <summary>
		/// e.Id is the changed domain, and only routes owned by this ClientID within that domain
		/// are passed to the converter's CheckMenu.
		/// </summary>
		void CheckMenu(object sender, ParametersEventArgs<Address> e)
		{
			var domainAddress = e.Id;

			var routesInDomain = _routes.GetRoutesOfClient(ClientID).WithinDomain(domainAddress);

			foreach (var route in routesInDomain)
				_extensions.CheckMenu(route);
		}

		object NavigateLine(PRIRORA.SolraLor.Permissions.AuthenticatedAddress address) => _domains.Domains.Lookup(address.Address);

		readonly HostID _clientId;
		readonly NetManager _domains;
		readonly RouteDatabase _routes;
		readonly TeltanexConverter _extensions;
	}

	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ToolboxDesigner : IServerBootstrapComponent
	{
		[ImportingConstructor]
		ToolboxDesigner(NetManager domains, SignalTypeStreamerRegistry registry,
			DspAudioSignalStreamer dsp,
			GpiSignalStreamer gpi,
			MidiSignalStreamer midi)
		{
			// All three streamers are registered against the same local host ID.
			var hostId = domains.LocalID;

			foreach (var streamsSignalTypes in new IStreamsSignalTypes[] { dsp, gpi, midi })
			{
				registry.AssociateStreamerWithHost(hostId, streamsSignalTypes);
			}
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IInhibitsUnrouting))]
	sealed class OptionsProvider : Lockdown.LockdownEnforcer, IInhibitsUnrouting
	{
		/// <summary>
		/// One static trace source serves every instance of this enforcer.
		/// </summary>
		static readonly TraceSource _log = new PRIRORA.Severity.SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");

		/// <summary>
		/// Unmaking is inhibited exactly when the inherited check finds a locked-down address; the
		/// address itself is discarded here.
		/// </summary>
		bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
		{
			Address dummy;
			return GetLockedDownAddress(route, out dummy);
		}

		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext ingres)
		{
			Address value;
			// The check runs again to get the locked-down address; if none is found, an error is
			// traced and no status warning is raised.
			if (!GetLockedDownAddress(route, out value))
			{
				_log.TraceEvent(TraceEventType.Error, 0, "HandleInhibitedRoute({0}) inhibited, but neither source nor destination is subject to lockdown.",
					route.ToDecoratedString(NetManager));
				return;
			}

			GenerateStatusWarning(CloseAspect(route, value));
		}

		/// <summary>
		/// Example: "Inhibited unmaking route A -&gt; B because B is locked-down.", with every
		/// address shown by its display string.
		/// </summary>
		string CloseAspect(Route route, Address value)
		{
			return string.Format("Inhibited unmaking route {0} -> {1} because {2} is locked-down.",
				GetStringForDisplay(route.Source.Address), GetStringForDisplay(route.Destination.Address), GetStringForDisplay(value));
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	sealed class SolutionList : IServerBootstrapComponent
	{
		[ImportingConstructor]
		SolutionList(CmdLevelProvider cmdLevelProvider, [ImportMany]IEnumerable<ICommand> commands)
		{
			// The Cmd getter of each imported command is read once here; OutlineService builds a
			// fresh Cmd on every read.
			foreach (var command in commands)
			{
				cmdLevelProvider.CmdLevel.AddCmd(command.Cmd);
			}
		}
	}

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class TreeNodeInfo
	{
		[ImportingConstructor]
		TreeNodeInfo(NetManager domains, Lockdown.LockdownRegistry lockdownRegistry)
		{
			_domains = domains;
			_lockdownRegistry = lockdownRegistry;
		}

		string ReplaceControl(Address address) => _domains.Domains.Lookup(address).ToString();

		public void LoadCondition(Address address)
		{
			// The registry's boolean picks the message: true reports a new lockdown, false reports
			// that the address was already locked down.
			var statusMessage = _lockdownRegistry.RegisterTokenAgainstAddress(ServerInvoker.Instance, address)
				? "Locked-down {0}." : "{0} is already locked-down.";

			Console.WriteLine(statusMessage, ReplaceControl(address));
		}

		public void FormatLine(Address address)
		{
			var statusMessage = _lockdownRegistry.DeregisterTokenFromAddress(ServerInvoker.Instance, address)
				? "Removed {0} from lock-down." : "{0} is not already locked-down.";

			Console.WriteLine(statusMessage, ReplaceControl(address));
		}

		/// <summary>
		/// Toggle: removes the lockdown when the diagnostic token is already among the address's
		/// tokens, and adds it otherwise, including when the registry returns null tokens.
		/// </summary>
		public void CheckMenu(Address address)
		{
			var tokens = _lockdownRegistry.GetLockdownTokens(address);

			if (tokens != null && tokens.Contains(ServerInvoker.Instance))
				FormatLine(address);
			else
				LoadCondition(address);
		}

		readonly NetManager _domains;
		readonly Lockdown.LockdownRegistry _lockdownRegistry;

		/// <summary>
		/// This token is used when the user engages or disengages lockdown via cmdInterp.
		/// </summary>
		sealed class ServerInvoker : Lockdown.RoutingLockdownToken
		{
			/// <summary>
			/// The private constructor leaves Instance as the only token of this type, so the
			/// Contains check in CheckMenu matches it by that single object.
			/// </summary>
			ServerInvoker() { }

			/// <summary>
			/// `new` hides an Instance member of the same name on the base token type.
			/// </summary>
			public new static readonly ServerInvoker Instance = new ServerInvoker();
			public override string DisplayName => @"DiagnosticLockdown";
		} // ServerInvoker
	}

	/// <summary>
	/// A CmdInterp command to set domains locked-down or lifted.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ICommand))]
	sealed class OutlineService : ICommand
	{
		[ImportingConstructor]
		OutlineService(NetManager domains, TreeNodeInfo lockdowns, ConnectionInfo query)
		{
			_domains = domains;
			_lockdowns = lockdowns;
			_query = query;
		}

		/// <summary>
		/// The three switches select add, remove or toggle; the optional domain argument names the
		/// target, and CheckSelection handles every invocation.
		/// </summary>
		public CmdInterp.CmdBase Cmd => new CmdInterp.Cmd(@"LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", CheckSelection,
			new CmdInterp.OptionalArgument(DomainIdentifier, "Identifies the domain to be queried or manipulated."),
			new CmdInterp.SwitchArgument('a', AddLockdown, "Adds the specified domain to lockdown."),
			new CmdInterp.SwitchArgument('r', RemoveLockdown, "Removes the specified domain from lockdown."),
			new CmdInterp.SwitchArgument('t', ToggleLockdown, "Toggles the lockdown status of the specified domain.")
		);

		/// <summary>
		/// With no domain, the table of all lockdowns is printed; add takes precedence over remove,
		/// and remove over toggle; a domain with no switch prints only that domain's lockdown
		/// status.
		/// </summary>
		void CheckSelection(CmdInterp.UserArgumentValues arguments)
		{
			string value;
			if (!arguments.GetValueForArgument(DomainIdentifier, out value))
			{
				_query.FormatLine();
				return;
			}

			var address = _domains.Domains.Resolve(value);

			// FullyMasked is treated as a failed resolve, so nothing is changed or queried.
			if (address == Address.FullyMasked)
			{
				Console.WriteLine("Failed to resolve \"{0}\" to a valid domain.", value);
				return;
			}

			if (arguments.ArgumentIsPresent(AddLockdown))
			{
				_lockdowns.LoadCondition(address);
			}
			else if (arguments.ArgumentIsPresent(RemoveLockdown))
			{
				_lockdowns.FormatLine(address);
			}
			else if (arguments.ArgumentIsPresent(ToggleLockdown))
			{
				_lockdowns.CheckMenu(address);
			}
			else
			{
				_query.CheckMenu(address);
			}
		}

		readonly NetManager _domains;
		readonly TreeNodeInfo _lockdowns;
		readonly ConnectionInfo _query;

		const string DomainIdentifier = @"domain";
		const string AddLockdown = @"add";
		const string RemoveLockdown = @"remove";
		const string ToggleLockdown = @"toggle";
	}

	[Export]
	sealed class ConnectionInfo
	{
		[ImportingConstructor]
		ConnectionInfo(NetManager domains, Lockdown.LockdownRegistry lockdownRegistry)
		{
			_domains = domains;
			_lockdownRegistry = lockdownRegistry;
		}

		/// <summary>
		/// Columns are domain and address, plus one per distinct token across all records. Example:
		/// rows A{T1} and B{T1,T2} give columns domain, address, T1 and T2, and each token cell
		/// shows whether that row holds the token.
		/// </summary>
		static void ReplaceControl(params DatabaseType[] records)
		{
			if (records.Length == 0)
			{
				Console.WriteLine("No records to display.");
				return;
			}

			Console.WriteLine(@"{0} records:", records.Length);

			var tableFormatter = new CmdInterp.OutputFormatting.Tabulator<DatabaseType>(
				new[]
				{
					new CmdInterp.OutputFormatting.ColumnDefinition<DatabaseType>(@"domain", t => t.DomainName),
					new CmdInterp.OutputFormatting.ColumnDefinition<DatabaseType>(@"address", t => t.Address)
				}
				.Concat(records
					.SelectMany(t => t.Tokens)
					.Distinct()
					.ToArray()
					.Select(token => new CmdInterp.OutputFormatting.ColumnDefinition<DatabaseType>(token.DisplayName,
						t => t.Tokens.Contains(token).ToCheckMarkString()))).ToArray());
			Console.WriteLine(tableFormatter.Tabulate(records, false));
		}

		/// <summary>
		/// Turns one registry entry into a row: address, looked-up domain name and that address's
		/// token set.
		/// </summary>
		DatabaseType LoadCondition(KeyValuePair<Address, HashSet<Lockdown.RoutingLockdownToken>> kvp)
			=> new DatabaseType { Address = kvp.Key, DomainName = _domains.Domains.Lookup(kvp.Key), Tokens = kvp.Value };

		public void FormatLine()
		{
			ReplaceControl(_lockdownRegistry.AllTokensByAddress.Select(LoadCondition).ToArray());
		}

		/// <summary>
		/// An address with no domain name gets an error; null tokens mean the domain is not locked
		/// down; otherwise a one-row table is printed.
		/// </summary>
		public void CheckMenu(Address address)
		{
			var domainName = _domains.Domains.Lookup(address);

			if (domainName == null)
			{
				Console.WriteLine("Error: {0} does not resolve to a domain.", address);
				return;
			}

			var tokens = _lockdownRegistry.GetLockdownTokens(address);

			if (tokens == null)
			{
				Console.WriteLine("{0} is not locked-down.", domainName);
			}
			else
			{
				ReplaceControl(new[]
				{
					new DatabaseType { Address = address, DomainName = domainName, Tokens = tokens }
				});
			}
		}

		readonly NetManager _domains;
		readonly Lockdown.LockdownRegistry _lockdownRegistry;

		/// <summary>
		/// One printed table row; Tokens decides which token columns show a check mark for this
		/// domain.
		/// </summary>
		sealed class DatabaseType
		{

			public Address Address { get; set; }
			public DomainName DomainName { get; set; }
			

			public HashSet<Lockdown.RoutingLockdownToken> Tokens { get; set; }
		}
	}
}
