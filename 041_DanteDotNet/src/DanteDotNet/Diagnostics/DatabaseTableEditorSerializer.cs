/*
 * Provides the TRACE console command, which toggles tracing of received ConMon control, monitoring
 * and metering messages. Each message kind has a ContextScopeEditorSerializer entry holding a
 * name, a switch character, an on/off flag, and delegates that attach or detach a static handler
 * on the matching ConMonClient event. The command's switch arguments are built from these entries.
 * When the command runs, each named switch flips its entry and subscribes or unsubscribes its
 * handler, and with no switches the current states are printed. Each handler traces the sending
 * device's name, which LoadPath finds from the message head.
 */
using System;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Text;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class DatabaseTableEditorSerializer : Command
	{
		#region Tracing state

		//- Tracing state presented to, and controlled by CmdInterp interface
		private readonly ContextScopeEditorSerializer[] childOutput = new ContextScopeEditorSerializer[] {
			new ContextScopeEditorSerializer( "control", 'c' )
			{
				// Each entry adds and removes the same static handler on the same event, so
				// Unsubscribe removes exactly what Subscribe added. The letters c, m and e become
				// the command's switch characters.
				Subscribe = () => { DanteAPI.ConMonClient.ReceivedControlMessage += AddSelection; },
				Unsubscribe = () => { DanteAPI.ConMonClient.ReceivedControlMessage -= AddSelection; },
			},

			new ContextScopeEditorSerializer( "monitoring", 'm' )
			{
				Subscribe = () => { DanteAPI.ConMonClient.ReceivedMonitoringMessage += DetachDockingPane; },
				Unsubscribe = () => { DanteAPI.ConMonClient.ReceivedMonitoringMessage -= DetachDockingPane; },
			},

			new ContextScopeEditorSerializer( "metering", 'e' )
			{
				Subscribe = () => { DanteAPI.ConMonClient.ReceivedMeteringMessage += ClearOptions; },
				Unsubscribe = () => { DanteAPI.ConMonClient.ReceivedMeteringMessage -= ClearOptions; },
			},
		};

		#endregion

		public DatabaseTableEditorSerializer ()
		{
		}

		/// <summary>
		/// The three handlers differ only in their event argument type. Each one resolves the
		/// sender name from the message head and traces the whole event args at Verbose level.
		/// </summary>
		private static void AddSelection( object parentUri,
			ControlMessageEventArgs cancelAvailable )
		{
			string ak = LoadPath( cancelAvailable.Message.Head );
			Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} sent {1}", ak, cancelAvailable );
		}

		private static void DetachDockingPane( object parentUri,
			MonitoringMessageEventArgs cancelAvailable )
		{
			string ak = LoadPath( cancelAvailable.Message.Head );
			Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} sent {1}", ak, cancelAvailable );
		}

		private static void ClearOptions( object parentUri,
			MeteringMessageEventArgs cancelAvailable )
		{
			string ak = LoadPath( cancelAvailable.MeteringMessage.Head );
			Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} sent {1}", ak, cancelAvailable );
		}

		public static string LoadPath ( MessageHead parentUri )
		{
			PriroraAssert.Assert( parentUri != null );

			DeviceId ak = parentUri.SourceDeviceId;

			// Scans every valid device and compares its ID with the head's source device ID.
			// Devices whose ID comes back null are skipped.
			Device al = Device.GetAllValidDevices()
					.FirstOrDefault( p => {
						DeviceId id = p.SafelyGetDeviceId();
						return id != null && id.Equals( ak );
					} );

			// If no device matches, the fixed text "unknown device" is returned rather than
			// failing.
			if (al == null) {
				return "unknown device";
			}

			return al.Name;

		}

		public override CmdInterp.CmdBase Cmd {
			get {
				// A new command is built on each read, with one switch argument per entry in
				// childOutput, in array order.
				return new CmdInterp.Cmd( "TRACE",
				"Configure tracing of RX ConMon messages to " +
				Trace.Name +
				"; omit all args to see tracing configuration.",
				FreeContext,
				childOutput.Select( p => p.ConnectDatabase() ).ToArray() );
			}
		}

		private void FreeContext ( CmdInterp.UserArgumentValues parentUri )
		{
			// Wraps the user's arguments so that ReplaceBuilder can serve as the filter predicate
			// over childOutput.
			DeviceInfoEditorSerializer ak = new DeviceInfoEditorSerializer {
				parentUri = parentUri
			};

			// Without a ConMon client there are no events to attach to, so only the error is
			// printed.
			if (!DanteAPI.ConMonClientExists) {
				Console.WriteLine( "Error: no client to target for tracing." );
				return;
			}

			ContextScopeEditorSerializer[] al =
				childOutput.Where( ak.ReplaceBuilder ).ToArray();

			// When no switches are given, the state of every entry is reported and none is
			// changed.
			if (al.Length == 0) {
				SearchBookmark();
				return;
			}

			// Each named entry toggles on its own. For example, with control and metering both
			// off, passing both switches subscribes both handlers, and repeating the command
			// unsubscribes them again.
			foreach (ContextScopeEditorSerializer am in al) {
				am.GenerateAssembly();
			}

		}

		private void SearchBookmark ()
		{
			foreach (var am in childOutput) {
				Console.WriteLine( am );
			}
		}

		private class ContextScopeEditorSerializer
		{
			private readonly string parentUri;
			private readonly char cancelAvailable;

			public ContextScopeEditorSerializer ( string parentUri, char cancelAvailable )
			{
				this.parentUri = parentUri;
				this.cancelAvailable = cancelAvailable;
			}

			//- true if tracing is enabled, false if not
			private bool containerDisposed;
			/// <summary>
			/// Starts false, so the first toggle subscribes. It stays in step with the actual
			/// subscription only because GenerateAssembly is the one place that changes it.
			/// </summary>
			private bool TracingState {
				get {
					return containerDisposed;
				}
				set {
					containerDisposed = value;
				}
			}

			public void GenerateAssembly ()
			{
				TracingState = !TracingState;
				if (TracingState) {
					Subscribe();
				}
				else {
					Unsubscribe();
				}
			}

			//- Used for cmd args:

			private string DisconnectPage {
				get {
					return string.Format( "Toggle tracing of {0} messages.", ViewServer );
				}
			}

			public string ViewServer {
				get {
					return parentUri;
				}
			}

			public CmdInterp.Argument ConnectDatabase ()
			{

				// The switch's long name is the message kind name, which is also the name
				// DeviceInfoEditorSerializer checks for, so the two must stay equal.
				return new CmdInterp.SwitchArgument( cancelAvailable,
					ViewServer,
					DisconnectPage );
			}

			//- Subscribe and unsubscribe delegates
			private Action sessionPosition;
			public Action Subscribe {
				get {
					return sessionPosition;
				}
				set {
					sessionPosition = value;
				}
			}
			private Action generatorInstance;
			public Action Unsubscribe {
				get {
					return generatorInstance;
				}
				set {
					generatorInstance = value;
				}
			}

			public override string ToString ()
			{
				// Gives text such as "Tracing control: False", printed once per entry when TRACE
				// runs without switches.
				return new StringBuilder().Append( "Tracing " )
						.Append( ViewServer ).Append( ": " )
						.Append( TracingState ).ToString();
			}



		}

		private sealed class DeviceInfoEditorSerializer
		{
			public CmdInterp.UserArgumentValues parentUri;

			internal bool ReplaceBuilder ( ContextScopeEditorSerializer parentUri )
			{
				// An entry is selected when an argument carrying the entry's name appears in the
				// user's input.
				return this.parentUri.ArgumentIsPresent( parentUri.ViewServer );
			}
		}
	}
}
