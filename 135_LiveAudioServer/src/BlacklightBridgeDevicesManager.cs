/*
 * Tracks which Dante device driver sits on each Blacklight port and passes device events to the
 * base class according to each port's configured mode. OnPortDriversBuilt creates devicesByPort
 * and subscribes to every port's mode changes; until then every handler returns early. Device add
 * and update events record the device at its port and forward only for Secondary ports, while
 * removal clears every slot holding the device. On a mode change or a full sweep, a device is
 * enabled only when no other port holding it has a different mode.
 */
namespace LiveAudioServer {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.Blacklight;
	using PRIRORA.DualDomainRouting;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.TempestDante;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Composition;

	[Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	sealed class BlacklightBridgeDevicesManager : ProcessInfoConditionInfo
	{
		readonly BlacklightPortDriversManager portDriversManager;
		/// <summary>
		/// Indexed by port index, null where no device is known; the array is also the lock for all
		/// access to it.
		/// </summary>
		DanteDeviceDriver[] devicesByPort;

		[ImportingConstructor]
		BlacklightBridgeDevicesManager(PRIRORA.SolraLor.Domains.DomainsManager domainsManager, BlacklightPortDriversManager portDriversManager, IProvidesGroupingIds groupingIds, PRIRORA.Blacklight.Bridge.Config.ConfiguredBlacklightBridgeDetector bridgeDetector)
			: base(domainsManager, groupingIds, new List<ConfiguredDeviceDetector> { bridgeDetector }) {
			this.portDriversManager = portDriversManager;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
		}

		/// <summary>
		/// Returns Unknown when there is no drivers manager or the index is past the last driver,
		/// e.g. index 4 with four drivers.
		/// </summary>
		BlacklightPortMode GetPortMode(int portIndex){
			return (portDriversManager == null || portDriversManager.AllBlacklightPortDrivers.Length <= portIndex)
				? BlacklightPortMode.Unknown
				: portDriversManager.AllBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortModeProvider.BlacklightPortMode;
		}

		void OnPortDriversBuilt(object sender, EventArgs e) {
			// One slot per port driver, addressed by each driver's IndexInRange.
			devicesByPort = new DanteDeviceDriver[portDriversManager.AllBlacklightPortDrivers.Length];
			lock (devicesByPort)
				foreach (var p in portDriversManager.AllBlacklightPortDrivers) {
					devicesByPort[p.IndexInRange] = null;
					p.ConfiguredBlacklightPortModeProvider.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
				}
		}

		/// <summary>
		/// Only ports other than portIndex that hold the same device count, and the lock is taken
		/// again safely because Monitor locks are reentrant for the same thread.
		/// </summary>
		bool HasOtherPortWithDifferentMode(int portIndex, DanteDeviceDriver device, BlacklightPortMode mode ){
			var found = false;
		
			if (devicesByPort != null)
				lock (devicesByPort)
					for (var i = 0; i < devicesByPort.Length; i++)
						if (i != portIndex && devicesByPort[i] == device)
							if (GetPortMode(i) != mode)
								found = true;

			return found;
		}

		void OnBlacklightPortModeChanged(object sender, EventArgs e){
			if(devicesByPort == null)
				return;

			lock (devicesByPort){
				var portModeArgs = e as BlacklightPortModeEventArgs;

				if(portModeArgs == null)
					return;

				// The event gives a port number, which ToIndex turns into a slot index.
				var index = AssignerRegularityHelper.ToIndex(AssignerRegularity.DualDomainPort, portModeArgs.PortNumber);

				if(devicesByPort[index] == null)
					return;

				var blpMode = portModeArgs.EnumValue;

				// A port switched to Secondary goes straight to
				// ReplaceProjectAndDisconnectNetwork, whatever the other ports do.
				if (blpMode == BlacklightPortMode.Secondary) {
					ReplaceProjectAndDisconnectNetwork(devicesByPort[index]);
					return;
				}

				// If one device sits on ports 0 and 1 and port 0 turns Primary while port 1 stays
				// Secondary, the device is not enabled.
				if (!HasOtherPortWithDifferentMode(index, devicesByPort[index], blpMode))
					EnableSymbolAndDisconnectNetwork(devicesByPort[index]);
			}
		}

		protected override void SearchMethodAndDisconnectNetwork() {
			if (devicesByPort == null)
				return;

			lock (devicesByPort)
				for (var i = 0; i < devicesByPort.Length; i++) {
					var blpMode = GetPortMode(i);
					var driver = devicesByPort[i];

					// Because of short-circuiting, RemoveStreamAndDisconnectNetwork runs only for
					// a non-null driver on a non-Secondary port, and a true result skips that
					// port.
					if(driver == null || blpMode == BlacklightPortMode.Secondary || RemoveStreamAndDisconnectNetwork(driver) || HasOtherPortWithDifferentMode(i, driver, blpMode))
						continue;
					
					EnableSymbolAndDisconnectNetwork(driver);
				}
		}

		protected override void ExtractSymbolAndDisconnectNetwork (object sender, ConfiguredDualDomainDeviceEventArgs e){

			if (devicesByPort == null)
				return;

			lock (devicesByPort) {
				// TdmPortNumber counts from 1, so port 1 fills slot 0.
				var index = e.DeviceConfiguration.TdmPortNumber - 1;
				devicesByPort[index] = e.DanteDevice;
	
				// The device is recorded on every port, but the base class only sees it for
				// Secondary ports.
				if (GetPortMode(index) == BlacklightPortMode.Secondary)
					base.ExtractSymbolAndDisconnectNetwork(sender, e);
			}
		}

		protected override void ViewNetworkAndDisconnectNetwork (object sender, ConfiguredDualDomainDeviceEventArgs e){
			if (devicesByPort == null)
				return;

			lock (devicesByPort) {
				var index = e.DeviceConfiguration.TdmPortNumber - 1;
				// Same 1-based port to slot mapping as for added devices.
				devicesByPort[index] = e.DanteDevice;

				if (GetPortMode(index) == BlacklightPortMode.Secondary)
					base.ViewNetworkAndDisconnectNetwork(sender, e);
			}
		}

		protected override void ListCommandAndDisconnectNetwork (object sender, DanteDeviceEventArgs e){
			if (devicesByPort == null)
				return;

			lock (devicesByPort) {
				// One device can occupy several ports, so every matching slot is cleared before
				// the base class handles the removal.
				for (var i = 0; i < devicesByPort.Length; i++)
					if (devicesByPort[i] == e.DanteDevice)
						devicesByPort[i] = null;

				base.ListCommandAndDisconnectNetwork(sender, e);
			}
		}
	}
}
