/*
 * Wires routing-related parts into the composition container and keeps them working while routes
 * are made and unmade. A route's lifecycle events reach RouteParameterControl through
 * ParameterControlRoutingClient, which attaches, refreshes or detaches parameter controls in both
 * directions between the route's terminals, and resets them when a domain's parameters change. Two
 * bootstrap components do their work in their constructors: one registers the DSP, GPI and MIDI
 * signal streamers against the local host, the other adds imported commands to the command level.
 * The LOCKDOWN command reads and changes a LockdownRegistry through DiagnosticLockdown and
 * LockdownReport, and UnroutingLockdownEnforcer uses lock-down to block unmaking routes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleRouting.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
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
using PRIRORA.UtilsLib.Composition;

// ReSharper disable InconsistentNaming
// ReSharper disable CoVariantArrayConversion

namespace ConsoleRouting
{
	/// <summary>
	/// Builds one streaming node for the local host when composed, and exposes it unchanged
	/// afterwards.
	/// </summary>
	[Export, UsedImplicitly]
	sealed class LocalStreamingNode
	{
		private readonly DynamicStreamingNode node;
		[UsedImplicitly, ImportingConstructor]
		LocalStreamingNode( [Import] NetManager netManager, [Import] DynamicStreamingNode.Factory nodeFactory )
		{
			// Turns the local host id into an Address and looks up its domain; the as-cast gives
			// null when that domain is not a Host, and that value goes to BuildNode as it is.
			Host host = netManager.Domains.GetDomain( new Address( netManager.LocalId ) ) as Host;

			this.node = nodeFactory.BuildNode( host );
		}
		public DynamicStreamingNode Node
		{
			get {
				return this.node; }
		}
	}

	/// <summary>
	/// The single shared instance wraps ParameterControlManager so that each operation is applied
	/// in both directions of a route: controllers at the destination against parameters at the
	/// source, then controllers at the source against parameters at the destination.
	/// </summary>
	[
		Export,
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	sealed class RouteParameterControl
	{
		[UsedImplicitly, ImportingConstructor]
		private RouteParameterControl( ParameterControlManager parameterControlManager )
		{
			this.parameterControlManager = parameterControlManager;
		}
		private readonly ParameterControlManager parameterControlManager;
		private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource( "ConsoleRouting.ParameterControl" );
		/// <summary>
		/// Look for a controller at each terminal of the route which controls a parameter at the other terminal of the route.
		/// If a controller is found, ensure the link is maintained by updating the other terminal whenever the controller changes the parameter.
		/// </summary>
		public void AttachControls( Route route )
		{
			// ReSharper disable once PossibleInvalidCastException
			ParameterControlResult result = this.parameterControlManager.Attach( route.Destination.Address, route.Source   );
			// A RouteNotMade result is not logged; any other result, success or not, is traced at
			// Information level with both addresses.
			if( result != ParameterControlResult.RouteNotMade ) {
				RouteParameterControl.TraceLog.TraceEvent( TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address, result );
			}
			// The reverse direction, so a route can carry control links each way at once.
			result = this.parameterControlManager.Attach( route.Source.Address,  route.Destination    );
			// ReSharper disable once PossibleInvalidCastException
			if( result != ParameterControlResult.RouteNotMade ) {
				RouteParameterControl.TraceLog.TraceEvent( TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address,  route.Destination.Address, result );
			}
		}
		/// <summary>
		/// Refresh the control overlay.  Used to ensure that a newly-controlled terminal  receives the current state of the controlling terminal.
		/// </summary>
		public void RefreshControls( Route route )
		{
			// Refreshes in the same two directions that AttachControls uses, so whichever terminal
			// is controlled receives the controller's current state.
			this.parameterControlManager.Refresh( route.Destination.Address, route.Source   );
			this.parameterControlManager.Refresh( route.Source.Address,      route.Destination );
		}
		/// <summary>
		/// Remove all controls attached to the specified route.
		/// </summary>
		public void DetachControls( Route route )
		{
			this.parameterControlManager.Detach( route.Destination.Address, route.Source   );
			this.parameterControlManager.Detach( route.Source.Address,      route.Destination );
		}
		/// <summary>
		/// Lookup existing controls, reset them, then look for new controls.
		/// </summary>
		public void ResetControls( Route route )
		{
			// Detach comes first so links built from the old parameters are dropped before new
			// ones are looked up; attaching first would let the detach remove the links just made.
			DetachControls( route );
			AttachControls( route );
		}
	}
	/// <summary>
	/// Maps route lifecycle handlers onto RouteParameterControl: made attaches, adjusted refreshes,
	/// unmade detaches, and a change of a domain's parameters resets the routes in that domain.
	/// </summary>
	[
		Export( typeof(IRoutingClient) ),
		Export,
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	class ParameterControlRoutingClient : IRoutingClient
	{
		private readonly NetManager netManager;
		private readonly RouteDatabase routeDatabase;
		private readonly RouteParameterControl parameterControl;
		/// <summary>
		/// Captured once from NetManager.LocalId; it picks out this client's routes in the route
		/// database.
		/// </summary>
		private readonly HostID clientId;
		[ImportingConstructor, UsedImplicitly]
		private ParameterControlRoutingClient( NetManager netManager, RouteDatabase routeDatabase, RouteParameterControl parameterControl )
		{
			this.netManager = netManager;
			this.clientId = netManager.LocalId;
			this.routeDatabase = routeDatabase;
			this.parameterControl = parameterControl;

			// Subscribed in the constructor, so every later change of a domain's parameters
			// reaches this shared instance.
			netManager.Domains.DomainParametersChanged += this.OnDomainParametersChanged;
		}
		#region IRoutingClient implementation
		public HostID ClientId
		{
			get { 
				return this.clientId; }
		}
		public Result HandleRouteMade( Route route )
		{
			this.parameterControl.AttachControls( route );
			return ConsoleRouting.ParameterControlRoutingClient.EXPECTED_MAKE_ROUTE_RESULT;
		}
		/// <summary>
		/// Initialisation needs no control work, so it only reports success.
		/// </summary>
		public Result HandleRouteInitialised( Route route )
		{
			return ConsoleRouting.ParameterControlRoutingClient.EXPECTED_MAKE_ROUTE_RESULT;
		}
		public Result HandleRouteUnmade( Route route )
		{
			this.parameterControl.DetachControls( route );
			return ConsoleRouting.ParameterControlRoutingClient.EXPECTED_MAKE_ROUTE_RESULT;
		}
		public Result HandleRouteAdjusted( Route route )
		{
			this.parameterControl.RefreshControls( route );
			return ConsoleRouting.ParameterControlRoutingClient.EXPECTED_MAKE_ROUTE_RESULT;
		}
		/// <summary>
		/// Failures are reported as a status-bar warning, for example "Failed to make
		/// &lt;signal&gt; route from &lt;source domain&gt; to &lt;destination domain&gt;:
		/// &lt;result description&gt;."
		/// </summary>
		public void HandleMakeRouteFailed( Route failedRoute, Result failureResult )
		{
			StatusBar.SendMessage( new WarningMsgEventArgs( String.Format( "Failed to make {0}: {1}.", this.DescribeRoute( failedRoute ), failureResult.ToDescription() ) ) );
		}
		private String DescribeRoute( Route route )
		{
			// The method group is bound to a delegate so both terminals are described the same
			// way; String.Format then renders whatever object the domain lookup returns.
			Func<AuthenticatedAddress, Object> lookup = this.LookupDomain;
			return String.Format( "{0} route from {1} to {2}", route.RoutedSignal.ToDescription(), lookup( route.Source ), lookup( route.Destination ) );
		}
		private void OnDomainParametersChanged( Object sender, ParametersEventArgs<Address> e )
		{
			Address domain = e.Id;
			// Only routes owned by this client and lying within the changed domain are reset;
			// routes in other domains keep their controls.
			foreach( Route route in this.routeDatabase.GetRoutesOfClient( this.ClientId ).WithinDomain( domain ) ) {
				parameterControl.ResetControls( route );
			}
		}
		private Object LookupDomain( AuthenticatedAddress terminal )
		{
			return this.netManager.Domains.Lookup( terminal.Address );
		}
		#endregion
		/// <summary>
		/// Every route handler here returns this value, so parameter control work never makes a
		/// route operation fail.
		/// </summary>
		private const Result EXPECTED_MAKE_ROUTE_RESULT = Result.Success;
	}
	/// <summary>
	/// Does its work entirely in the constructor, so the three streamers are associated with the
	/// local host id as soon as composition creates the component.
	/// </summary>
	[
		Export( typeof(IServerBootstrapComponent) ),
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	sealed class SignalStreamerBootstrap : IServerBootstrapComponent
	{
		[ImportingConstructor, UsedImplicitly]
		private SignalStreamerBootstrap( NetManager netManager, SignalTypeStreamerRegistry streamerRegistry, DspAudioSignalStreamer dspStreamer, GpiSignalStreamer gpiStreamer, MidiSignalStreamer midiStreamer )
		{
			HostID id = netManager.LocalId;
			var values = new IStreamsSignalTypes[] {
				dspStreamer,
				gpiStreamer,
				midiStreamer
			};
			foreach( IStreamsSignalTypes streamer in values ) {
				streamerRegistry.AssociateStreamerWithHost( id, streamer );
			}
		}

	}

	/// <summary>
	/// Uses the lock-down state from the LockdownEnforcer base to decide whether an existing route
	/// may be unmade, and warns when it may not.
	/// </summary>
	[
		Export( typeof(IInhibitsUnrouting) ),
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
	{
		private static readonly TraceSource TraceLog = new SeverityTraceSource( "ConsoleRouting.UnroutingLockdownEnforcer" );
		#region IInhibitsUnrouting implementation
		Boolean IInhibitsUnrouting.InhibitsUnmakingExistingRoute( Route route )
		{
			// Only the boolean matters here; the locked-down address is needed just for the
			// message.
			Address _;
			return this.GetLockedDownAddress( route, out _ );
		}
		void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute( Route route, IRoutingContext context )
		{
			Address lockedDownAddress;
			Boolean result = this.GetLockedDownAddress( route, out lockedDownAddress );
			// Reached when unmaking was inhibited yet neither terminal reports lock-down; the
			// error is traced and no status warning is shown.
			if( result == false ) {
				String routeString = route.ToDecoratedString( NetManager );
				UnroutingLockdownEnforcer.TraceLog.TraceEvent( TraceEventType.Error, 0, String.Format( "HandleInhibitedRoute({0}) inhibited, but neither source nor destination is subject to lock-down.", routeString ) );
				return;
			}
			GenerateStatusWarning( this.BuildInhibitedMessage( route, lockedDownAddress ) );
		}
		#endregion
		/// <summary>
		/// Produces text such as "Inhibited unmaking route A -&gt; B because A is locked-down.",
		/// where each name comes from GetStringForDisplay.
		/// </summary>
		private String BuildInhibitedMessage( Route route, Address lockedDownAddress )
		{
			PriroraAssert.Assert( route != null );
			String errorSource = GetStringForDisplay( route.Source      .Address );
			String destination = GetStringForDisplay( route.Destination .Address );
			String lockedDown  = GetStringForDisplay( lockedDownAddress );
			return String.Format( "Inhibited unmaking route {0} -> {1} because {2} is locked-down.", errorSource, destination, lockedDown );
		}
	}
	/// <summary>
	/// Adds the Cmd of each exported ICommand, including LockdownCommand, to the command level when
	/// the bootstrap component is composed.
	/// </summary>
	[
		Export( typeof(IServerBootstrapComponent) ),
		UsedImplicitly
	]
	sealed class DiagnosticCommandsBootstrap : IServerBootstrapComponent
	{
		[UsedImplicitly, ImportingConstructor]
		private DiagnosticCommandsBootstrap( CmdLevelProvider cmdLevelProvider, [ImportMany] IEnumerable<ICommand> commands )
		{
			foreach( ICommand command in commands ) {
				cmdLevelProvider.CmdLevel.AddCmd( command.Cmd );
			}
		}
	}
	/// <summary>
	/// Registers and removes one token of its own per address, so diagnostic lock-down stays
	/// separate from any other token already held for that address.
	/// </summary>
	[
		Export,
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	sealed class DiagnosticLockdown
	{

		private readonly NetManager netManager;
		private readonly LockdownRegistry lockdownRegistry;
		[UsedImplicitly, ImportingConstructor]
		private DiagnosticLockdown( NetManager netManager, LockdownRegistry lockdownRegistry )
		{

			this.netManager = netManager;
			this.lockdownRegistry  = lockdownRegistry;
		}
		private String GetDomainName( Address address )
		{
			return this.netManager.Domains.Lookup( address ).ToString();
		}

		public void Add( Address address )
		{
			// RegisterTokenAgainstAddress returning true means the token was newly added; false
			// selects the "already locked-down" message.
			Console.WriteLine( this.lockdownRegistry.RegisterTokenAgainstAddress( DiagnosticLockdown.DiagnosticLockdownToken.Instance, address ) ? "Locked-down {0}." : "{0} is already locked-down.", this.GetDomainName( address ) );
		}

		public void Remove( Address address )
		{
			// False from deregistration selects the "not already locked-down" message.
			Console.WriteLine( this.lockdownRegistry.DeregisterTokenFromAddress( DiagnosticLockdown.DiagnosticLockdownToken.Instance, address ) ? "Removed {0} from lock-down." : "{0} is not already locked-down.", this.GetDomainName( address ) );
		}

		public void Toggle( Address address )
		{
			// A null set means the address has no lock-down entry at all and is treated as not
			// diagnostically locked, so Toggle adds it.
			HashSet<RoutingLockdownToken> tokens = lockdownRegistry.GetLockdownTokens( address );
			if( tokens != null && tokens.Contains( DiagnosticLockdown.DiagnosticLockdownToken.Instance ) ) {
				Remove( address );
			} else {
				Add( address );
			}
		}
		/// <summary>
		/// Add, Remove and Toggle each pass the same Instance, so the registry sees at most that
		/// one diagnostic token per address; DisplayName becomes its column header in
		/// LockdownReport.
		/// </summary>
		sealed class DiagnosticLockdownToken :
			RoutingLockdownToken
		{
			public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();
			public override String DisplayName
			{
				get {
					return "DiagnosticLockdown"; }
			}
		}
	}
	[
		Export( typeof(ICommand) ),
		PartCreationPolicy( CreationPolicy.Shared ),
		UsedImplicitly
	]
	sealed class LockdownCommand : ICommand
	{
		#region commands
		private const String DomainArgument = ("domain");
		private const String AddArgument = ("add");
		private const String RemoveArgument = ("remove");
		private const String ToggleArgument = ("toggle");
		#endregion

		private readonly NetManager    netManager;
		private readonly DiagnosticLockdown diagnosticLockdown;
		private readonly LockdownReport      lockdownReport;
		#region Construction
		[UsedImplicitly, ImportingConstructor]
		private LockdownCommand( NetManager netManager, DiagnosticLockdown diagnosticLockdown, LockdownReport lockdownReport )
		{
			this.netManager    = netManager;
			this.diagnosticLockdown = diagnosticLockdown;
			this.lockdownReport   = lockdownReport;
		}
		#endregion
		#region ICommand implementation
		public CmdBase Cmd
		{
			get {
				// The domain argument is optional; the add, remove and toggle switches each act
				// only when a domain is given.
				Argument[] arguments = {
					new OptionalArgument( LockdownCommand.DomainArgument, "Identifies the domain to be queried or manipulated." ),
					new SwitchArgument( 'a', LockdownCommand.AddArgument,      "Adds the specified domain to lockdown."    ),
					new SwitchArgument( 'r', LockdownCommand.RemoveArgument,   "Removes the specified domain from lockdown." ),
					new SwitchArgument( 't', LockdownCommand.ToggleArgument,   "Toggles the lockdown status of the specified domain." )
				};
				return new Cmd( "LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", this.Execute, arguments );
			}
		}
		#endregion
		/// <summary>
		/// With no domain it prints the full report; an unresolvable name prints an error;
		/// otherwise the first switch present, checked in the order add, remove, toggle, runs, so
		/// giving both add and remove only adds; with no switch it reports that one domain.
		/// </summary>
		private void Execute( UserArgumentValues values )
		{
			String domainName;
			if( !values.GetValueForArgument( LockdownCommand.DomainArgument, out domainName ) ) {
				this.lockdownReport.DisplayAll();
				return;
			}

			Address address = this.netManager.Domains.Resolve( domainName );

			// Resolve signals a name it cannot resolve by returning Address.FullyMasked.
			if( address == Address.FullyMasked ) {
				Console.WriteLine( "Failed to resolve \"{0}\" to a valid domain.", domainName );
				return;
			}

			if( values.ArgumentIsPresent( LockdownCommand.AddArgument ) ) {
				this.diagnosticLockdown.Add( address );
			} else if( values.ArgumentIsPresent( LockdownCommand.RemoveArgument ) ) {
				this.diagnosticLockdown.Remove( address );
			} else if( values.ArgumentIsPresent( LockdownCommand.ToggleArgument ) ) {
				this.diagnosticLockdown.Toggle( address );
			} else {
				this.lockdownReport.DisplayDomain( address );
			}
		}
	}
	[
		Export,
		UsedImplicitly
	]
	sealed class LockdownReport
	{
		private readonly NetManager    netManager;
		private readonly LockdownRegistry lockdownRegistry;
		#region Construction
		[UsedImplicitly, ImportingConstructor]
		private LockdownReport( NetManager netManager, LockdownRegistry lockdownRegistry )
		{
			this.netManager      = netManager;
			this.lockdownRegistry = lockdownRegistry;
		}
		#endregion
		/// <summary>
		/// Builds domain and address columns, then one check-mark column per distinct token across
		/// all records, in order of first appearance; for example, records A {DiagnosticLockdown}
		/// and B {DiagnosticLockdown, X} give columns domain, address, DiagnosticLockdown, X, with
		/// X unchecked for A.
		/// </summary>
		private static void Display( params DomainRecord[] records )
		{
			// Guards the empty case, which DisplayAll reaches when the registry holds no entries.
			if( records.Length == 0 ) {
				Console.WriteLine("No records to display.");
				return;
			}
			Console.WriteLine("{0} records:", records.Length);
			ColumnDefinition<DomainRecord>[] columns = Enumerables.Flatten( new IEnumerable<ColumnDefinition<DomainRecord>>[] {
				new[] {
					new ColumnDefinition<DomainRecord>( "domain",  record => record.DomainName ), 
					new ColumnDefinition<DomainRecord>( "address", record => record.Address    ), 
				},
				records
					.SelectMany( record => record.Tokens ).Distinct().ToArray()
					.Select( token =>
						new ColumnDefinition<DomainRecord>( token.DisplayName, record => record.Tokens.Contains( token ).ToCheckMarkString() )
					)
			} ).ToArray();

			Console.WriteLine( new Tabulator<DomainRecord>( columns ).Tabulate( records, false ) );
		}

		/// <summary>
		/// Turns one registry entry into a report row, resolving the address to its domain name.
		/// </summary>
		private DomainRecord CreateRecord( KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry )
		{
			return new DomainRecord
			{
				Address    = entry.Key,
				DomainName = this.netManager.Domains.Lookup( entry.Key ),
				Tokens     = entry.Value
			};
		}
		public void DisplayAll()
		{
			Display(
				this.lockdownRegistry.AllTokensByAddress
					.Select( this.CreateRecord )
					.ToArray()
			);
		}
		public void DisplayDomain( Address address )
		{
			DomainName domainName = this.netManager.Domains.Lookup( address );
			// A null name means the address belongs to no known domain, so no lookup in the
			// lock-down registry is attempted.
			if( domainName == null ) {
				Console.WriteLine( "Error: {0} does not resolve to a domain.", address );
				return;
			}
			HashSet<RoutingLockdownToken> tokens = this.lockdownRegistry.GetLockdownTokens( address );

			// A null token set means no lock-down entry exists; a non-null empty set would still
			// print one row with no token columns.
			if( tokens == null ) {
				Console.WriteLine( "{0} is not locked-down.", domainName );
				return;
			}
			Display(
				new DomainRecord
				{
					Address    = address,
					DomainName = domainName,
					Tokens     = tokens
				}
			);
		}

		/// <summary>
		/// Mutable row holder for the report, filled by object initialisers in CreateRecord and
		/// DisplayDomain.
		/// </summary>
		sealed class DomainRecord
		{
			private Address address;
			private DomainName domainName;
			private HashSet<RoutingLockdownToken> tokens;

			public Address Address
			{
				get { return address; }
				set { address = value; }
			}
			public DomainName DomainName
			{
				get { return domainName; }
				set { domainName = value; }
			}
			public HashSet<RoutingLockdownToken> Tokens
			{
				get { return tokens; }
				set { tokens = value; }
			}
		}
	}
}
