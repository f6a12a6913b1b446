/*
 * Builds the "Tempest" diagnostics command level for the command interpreter. TempestCommandLevel
 * is a shared MEF export; once its ITempestCommand imports are satisfied, it asks each one for a
 * command, then adds the browsing-allocations command and the service-discovery sub-level itself.
 * The level reaches the interpreter only when AddToLevel attaches it to a parent. The table
 * commands print to the console through static Tabulator column definitions, and the browse
 * commands forward to the ServiceDiscoveryManager singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.Diagnostics {
	[Export( typeof( ITempestCommand ) )]
	sealed class EnvironmentsCommand : ITempestCommand {
		/// <summary>
		/// Copied to an array once at construction, so the set of environments stays fixed for the
		/// lifetime of this command.
		/// </summary>
		private readonly TempestDanteEnvironment[] environments;

		[ImportingConstructor]
		EnvironmentsCommand( [ImportMany] IEnumerable<TempestDanteEnvironment> environments ) {
			this.environments = environments.ToArray();
		}

		/// <summary>
		/// Built once and shared by every call; each column maps one environment to a cell, with
		/// the flags rendered through ToCheckMarkString.
		/// </summary>
		private static readonly Tabulator<TempestDanteEnvironment> EnvironmentTabulator = new Tabulator<TempestDanteEnvironment>(
			new ColumnDefinition<TempestDanteEnvironment>( "name", env => env.Name ),
			new ColumnDefinition<TempestDanteEnvironment>( "available", env => env.ClientIsAvailable.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>( "metering", env => env.MeteringIsEnabled.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>( "serial", env => env.SerialIsEnabled.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>( "vendor b'cast", env => env.VendorBroadcastIsEnabled.ToCheckMarkString() )
			);

		CmdBase ITempestCommand.CreateCmd() {
			return new Cmd( "ENVironments", "Displays information about any TempestDante environments.", ShowEnvironments );
		}

		void ShowEnvironments() {
			// With no environments a message is printed and the table is skipped.
			if (environments.Length == 0) {
				Console.WriteLine( "No TempestDante environments." );
				return;
			}

			Console.WriteLine();
			Console.WriteLine( EnvironmentTabulator.Tabulate( environments, false ) );
		}
	}

	class BrowsingAllocationsCommand : ITempestCommand {
		static readonly Tabulator<AllocationEntry> AllocationTabulator = new Tabulator<AllocationEntry>(
			new ColumnDefinition<AllocationEntry>( "index", entry => entry.Index ),
			new ColumnDefinition<AllocationEntry>( "device id", entry => entry.DeviceId ),
			new ColumnDefinition<AllocationEntry>( "name", entry => entry.Name )
			);

		public CmdBase CreateCmd() {
			return new Cmd( "BrowsingAllocations", "Show global index allocations to browsed devices in the TempestDante environment.", ShowAllocations );
		}

		void ShowAllocations() {
			// Reads the allocator singleton's index-to-DeviceId map at the moment the command
			// runs.
			var allocations = BrowsedDeviceIndexAllocator.Instance.DeviceIdsByIndex;
			if (allocations.Count == 0) {
				Console.WriteLine( "No allocations have been made." );
				return;
			}

			Console.WriteLine( "Allocated indices (total {0}):", allocations.Count );
			// Each map pair becomes an AllocationEntry row, so the tabulator can read Index,
			// DeviceId and Name from it.
			Console.WriteLine( AllocationTabulator.Tabulate( allocations.Select( AllocationEntry.FromPair ), false ) );
		}

		sealed class AllocationEntry {
			public static AllocationEntry FromPair( KeyValuePair<int, DeviceId> pair ) {
				return new AllocationEntry {Index = pair.Key, DeviceId = pair.Value};
			}

			public int Index { get; private set; }

			public DeviceId DeviceId { get; private set; }

			public string Name {
				get {
					// Casting to object makes this a plain reference null check that bypasses any
					// == overload on DeviceId; a null id shows as "<error>" instead of reaching
					// ResolveIdToName.
					if ((object)DeviceId == null)
						return "<error>";
					return DeviceId.ResolveIdToName();
				}
			}
		}
	}

	[Export( typeof( ICommand ) ), PartCreationPolicy( CreationPolicy.Shared )]
	internal sealed class TempestCommandLevel : InitComponentImporter<ITempestCommand>, ICommand {
		private readonly CmdLevel cmdLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");

		public CmdLevel CmdLevel {
			get {
				PriroraAssert.Assert( cmdLevel != null );
				return cmdLevel;
			}
		}

		/// <summary>
		/// Runs after MEF has filled Components; the imported commands go into the level first,
		/// followed by the two entries built here by hand.
		/// </summary>
		protected override void HandleImportsSatisfied() {
			base.HandleImportsSatisfied();

			foreach ( var command in Components ) {
				cmdLevel.AddCmd( command.CreateCmd() );
			}

			// BrowsingAllocationsCommand carries no Export attribute, so it is created and added
			// directly rather than imported.
			cmdLevel.AddCmd( new BrowsingAllocationsCommand().CreateCmd() );
			// The service-discovery commands are nested as a whole sub-level, not as a single
			// command.
			cmdLevel.AddCmd( new ServiceDiscoveryCommandLevel().CmdLevel );
		}

		/// <summary>
		/// Attaches the whole Tempest level, not its individual commands, to the parent.
		/// </summary>
		void ICommand.AddToLevel( CmdLevel parent ) {
			parent.AddCmd( cmdLevel );
		}
	}

	class BrowseInvokeCommand {
		internal CmdBase CreateCmd() {
			// Each browse command only wraps a call on the ServiceDiscoveryManager singleton; the
			// lambda defers that call until the command is run.
			return new Cmd( "INVoke", "Request a Service Discovery Browse", () => ServiceDiscoveryManager.Instance.BrowseInvoke() );
		}
	}
	class BrowseStartCommand {
		internal CmdBase CreateCmd() {
			return new Cmd( "STArt", "Start a Service Discovery Browse loop", () => ServiceDiscoveryManager.Instance.BrowseStartTimer() );
		}
	}

	class BrowseStopCommand {
		public CmdBase CreateCmd() {
			return new Cmd( "STOp", "Stop a Service Discovery Browse loop", () => ServiceDiscoveryManager.Instance.BrowseStopTimer() );
		}
	}
}
