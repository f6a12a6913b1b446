/*
 * Implements the Live Recorder as a bulk-IO device driver on the MADI protocol. When the host
 * builds IO, it creates an audio sub-host sized from the MADI connector and then starts a
 * LiveRecorderState over that IO. Settings applied to the driver are forwarded to that state, and
 * recorder changes come back as settings-changed events. Losing the environment resets the
 * recorder, name changes rename it, and disposal tears the state down before the base driver.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using LiveRecorder;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveRecorder;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.LiveRecorder
{
	[DeviceClassification ("Live Recorder", false)]
	public class DeviceDriver : BulkIODeviceDriver
	{
		DeviceIOCollection surfaceIO;
		readonly LiveRecorderState recorderState;
		readonly Recorder.Factory recorderFactory;

		internal DeviceDriver (IHostsDevices environment, Recorder.Factory recorderFactory) : base (environment)
		{
			this.recorderFactory = recorderFactory;

			// DeviceLayerUpdated is the state's callback, so recorder-side changes surface through
			// OnSettingsChanged.
			recorderState = new LiveRecorderState (DeviceLayerUpdated);

			FinishInit ();
		}

		static readonly SeverityTraceSource trace = new SeverityTraceSource ("LiveRecorder.DeviceDriver");
		static readonly SeverityTraceSource infoTrace = new SeverityTraceSource ("LiveRecorder.DeviceDriver(info)", SourceLevels.Information);

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}

		//--------------------------------------------------------- SETTINGS ----

		public override DeviceSettings Settings
		{
			get
			{
				// With a running recorder the result carries its number and rehearse-mode flag;
				// otherwise a plain DeviceSettings is used, and the shared fields are filled in
				// either way.
				var deviceSettings = recorderState.Get () ?? new DeviceSettings ();
				FillDeviceSettings (deviceSettings);
				return deviceSettings;
			}
		}

		//-------------------------------------------------------- COMMS/ID -----

		public override CommunicationsProtocol CommunicationsProtocol
		{
			get
			{
				Debug.Assert (MadiCommunicationsProtocol.Instance != null);
				return MadiCommunicationsProtocol.Instance;
			}
		}

		//-------------------------------------------------------------- IO -----

		protected override string BulkIOName
		{
			get { return "Audio"; }
		}

		protected override DeviceIOCollection BulkDeviceIO
		{
			get { return surfaceIO; }
		}

		protected override void BuildAndRegisterIO (Host host)
		{
			const ushort DEV_SUBHOST = 1;

			//  Bulk IO
			base.BuildAndRegisterIO (host);
			// The audio IO sits on SolraLor's IO layer (the enum holds no Audio layer).
			BulkIOSubHost = new SubHost (host, DEV_SUBHOST, BulkIOName) { Layers = Layers.Io };

			// Inputs and outputs are sized alike; for example a ConnectedIOCount of 64 gives 64
			// audio inputs and 64 audio outputs on sub-host 1.
			var ioCount = Host.Services.Get<MadiConnector>().ConnectedIOCount;
			surfaceIO = new DeviceIOCollection (BulkIOSubHost, ioCount, ioCount, Signals.Audio);
			AttachIO (surfaceIO, true);

			// The recorder starts only after the IO is attached, so the adapter it receives
			// already sees the full collection.
			recorderState.StartStateMachine (recorderFactory, new NetworkSettingsAdapter (BulkIOSubHost, surfaceIO));
			recorderState.UpdateAddress (Name);
		}

		protected override void HandleEnvironmentChanged ()
		{
			base.HandleEnvironmentChanged ();

			if (Environment == null)
			{
				// The routing server is going to be shutdown, and the Live Recorder doesn't have the
				// IO level disconnect which it really should have. Here the Live Recorder adapter drops
				// the IO to the disconnected state.
				recorderState.ResetState ();
			}
		}

		protected override void RedirectBulkIOToHostIO (IEnvironment environment)
		{
			var router = environment.Services.Get<Router> ().RoutingServer;

			// Terminate any routes to the device.
			BulkIODevicesHost bulkIoDevicesHost = Host as BulkIODevicesHost;
			// Routes are removed from every input and output domain address of the host before the
			// base redirect runs.
			var domains = Enumerables.Flatten (bulkIoDevicesHost.InputDomains, bulkIoDevicesHost.OutputDomains);
			var ipAdr = domains.Select (domain => domain.Address);

			foreach (Address ioAddress in ipAdr)
			{
				router.UnmakeAllRoutesWithinDomain (ioAddress, caller: "UnmakeAllRoutesAtHost");
			}

			base.RedirectBulkIOToHostIO (environment);
		}

		public override bool ApplySettings (int settingsIndex, object settings)
		{
			if (!base.ApplySettings (settingsIndex, settings))
			{
				return false;
			}

			// Settings of other types are still accepted once the base accepts them; a request
			// sent before the recorder exists is held and applied when the recorder is built.
			if (settings is LiveRecorderSettings recorderSettings)
			{
				recorderState.RequestNewValues ( recorderSettings);
			}

			return true;
		}

		private void DeviceLayerUpdated(LiveRecorderSettings settings)
		{

			// Get returns null when no recorder exists, and that null is not raised as a change.
			if ( settings != null)
				OnSettingsChanged (new SettingsEventArgs { Settings = settings });

		}

		protected override void OnNameChanged ()
		{
			base.OnNameChanged ();

			recorderState.UpdateAddress (Name);

		}

		protected override void Dispose (bool disposing)
		{
			// Disposing the state releases the recorder and drops the callback; the finally block
			// still runs base disposal if that step throws.
			try
			{
				if (disposing)
				{
					recorderState.Dispose ();
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}
	}
}
