/*
 * Acts as the single shared Dante environment for IO devices, passing network-node events from the
 * base environment on to imported helpers. Add and modify events for Dante-enabled devices go to
 * deviceBuilder.AttachWindow. Network status changes go to deviceBuilder.CopyBuilder for such
 * devices, or to SdpDeviceManager for Sdp nodes. Each change of the ConMon client is handed to
 * every imported consumer, and the client is exposed through IProvidesConMonClient. The
 * constructor records the instance in a static field for Instance, and a second construction
 * throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice {
	[Export(typeof(TempestDanteEnvironment))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class IODeviceDanteEnvironment: TempestDanteEnvironment, IProvidesConMonClient {
		[Import]
		FunctionListOutlineAttribute deviceBuilder;
		[ImportMany]
		IEnumerable<ConditionListOutlineAttribute> conMonClientConsumers;

		[Import]
		SdpDeviceManager SdpDeviceManager { get; set; }

		/// <summary>
		/// Under instanceLock a second construction throws InvalidOperationException, so the static
		/// field keeps the first instance built.
		/// </summary>
		IODeviceDanteEnvironment(): base(MeteringServer.Instance) {
			lock (instanceLock) {
				if (instance != null) {
					throw new InvalidOperationException(GetType() + " has already been initialised");
				}
				instance = this;
			}
		}

		static readonly object instanceLock = new object ();

		/// <summary>
		/// The assert flags use before construction; otherwise the getter returns whatever the
		/// constructor stored.
		/// </summary>
		internal static IODeviceDanteEnvironment Instance {
			get {
				lock (instanceLock) {
					PriroraAssert.Assert (instance != null, "IODeviceDanteEnvironment Instance used before construction.");
					return instance;
				}
			}
		}
		static IODeviceDanteEnvironment instance;

		/// <summary>
		/// Metering counts as enabled only when both the environment configuration and the base
		/// class allow it.
		/// </summary>
		public override bool MeteringIsEnabled => EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled && base.MeteringIsEnabled;

		protected override bool BrowseForSdps => EnvironmentConfigurationSpecifier.Instance.BrowseForSdps;

		/// <summary>
		/// Consumers also receive null when the client goes away, whereas ClientAvailable is raised
		/// only while a client exists.
		/// </summary>
		protected override void HandleConMonClientChanged() {
			base.HandleConMonClientChanged ();

			foreach (var consumer in conMonClientConsumers) {
				consumer.EditTextFile (DanteAPI.ConMonClient);
			}
			if (DanteAPI.ConMonClient != null) {
				ClientAvailable?.Invoke (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Single filter for which devices reach deviceBuilder: a device must be Dante-enabled.
		/// </summary>
		bool ShouldHandleDevice(Device device) => device.IsDanteEnabled;

		/// <summary>
		/// Added and modified nodes go through the same test, so a device that becomes
		/// Dante-enabled after it was added is picked up on a later modification.
		/// </summary>
		protected override void ProcessNodeAdded(NetworkNode node) {
			base.ProcessNodeAdded (node);

			if (node is Device device && ShouldHandleDevice(device)) {
				deviceBuilder.AttachWindow (device);
			}
		}

		protected override void ProcessNodeModified(NetworkNode node) {
			base.ProcessNodeModified (node);

			if (node is Device device && ShouldHandleDevice(device)) {
				deviceBuilder.AttachWindow (device);
			}
		}

		/// <summary>
		/// Sdp nodes skip the Dante-enabled filter, and every status change for one is passed on
		/// with its status.
		/// </summary>
		protected override void ProcessNodeNetworkStatusChanged(NetworkNode node, NodeNetworkStatus nodeNetworkStatus) {
			base.ProcessNodeNetworkStatusChanged (node, nodeNetworkStatus);

			if (node is Device device) {
				if (ShouldHandleDevice(device)) {
					deviceBuilder.CopyBuilder (device, nodeNetworkStatus);
				}
			} else if (node is Sdp sdp) {
				SdpDeviceManager.UpdateOrBuildSdpDevice (sdp, nodeNetworkStatus);
			}
		}

		#region IProvidesConMonClient

		Client IProvidesConMonClient.Client => DanteAPI.ConMonClient;

		public event EventHandler ClientAvailable;

		/// <summary>
		/// Reports DanteAPI.ConMonClientExists rather than testing Client for null.
		/// </summary>
		bool IProvidesConMonClient.ClientIsAvailable => DanteAPI.ConMonClientExists;

		#endregion
	}
}
