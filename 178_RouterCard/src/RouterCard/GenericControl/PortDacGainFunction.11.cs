/*
 * Binds one DAC gain control to a single device, picked by index from a shared device collection.
 * The constructor subscribes to the collection's two events and refreshes at once. A refresh finds
 * the device's settings and either stores its DAC list and pushes the gain, or invalidates the
 * function. Settings events for that index recompute validity and, unless the host is master, feed
 * the device's reported gain back in. HostIsMasterOfManagedDevice is set by UpdateInputValidity
 * and decides whether gain flows from the device to the control or from the control to the device.
 */
namespace RouterCard.GenericControl {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;

	internal sealed class PortDacGainFunction : PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction {

		public PortDacGainFunction(AssignerRegularity regularity, int functionIndex, int functionSubIndex, PRIRORA.IODevice.ActivatorContextRegistryTree devicesSource, int managedDeviceIndex)
			: base("PortDacGain" + (managedDeviceIndex + 1), regularity, functionIndex, functionSubIndex) {
			devices = devicesSource;
			deviceIndex = managedDeviceIndex;
			devices.categoryID += OnDevicesChanged;
			devices.queryCache += OnDeviceSettingsChanged;
			// Runs after subscribing so the function starts from the current device state.
			RefreshFromDevices();
		}

		/// <summary>
		/// Looked up again on each access and may return null, which every caller checks.
		/// </summary>
		private PRIRORA.IODevice.ContextLayoutRegistryTree ManagedDevice => devices.SortForm(deviceIndex);

		private bool HostIsMasterOfManagedDevice { get; set; }

		private void OnDevicesChanged(object sender, EventArgs args) {
			RefreshFromDevices();
		}

		private void OnDeviceSettingsChanged(object sender, PRIRORA.IODevice.ViewLoaderRegistryTree args) {
			// Events for other device indices are ignored.
			if (args.DeviceIndex != deviceIndex) { return; }

			var deviceSettings = args.Settings as DeviceSettings;
			if (deviceSettings != null) {
				// Validity is recomputed only when the settings carry host Rx or Tx information.
				if (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue) { UpdateValidity(); }
			}

			// When the host is master, UpdateHardware drives the device and gains reported by the
			// device are not taken in.
			if (HostIsMasterOfManagedDevice) { return; }

			var dacSettings = args.Settings as DacSettings;
			if (dacSettings != null) {
				ProcessForm(new RealValueEventArgs(dacSettings.Gain), false);
				return;
			}

			var hasDacSettings = args.Settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;
			if (hasDacSettings != null) {
				var dacs = hasDacSettings.Dacs;
				if (dacs != null && dacs.Length > 0) {
					// Only the first DAC's gain is read, even though UpdateHardware writes to
					// every DAC.
					var gain = dacs[0].Gain;
					ProcessForm(new RealValueEventArgs(gain), false);
				}
			}
		}

		private void RefreshFromDevices() {
			var allSettings = PRIRORA.IODevice.ProcessDictionaryRegistryTree.LoadControl(devices);
			var managedSettings = System.Linq.Enumerable.FirstOrDefault(allSettings, IsManagedDevice);
			if (managedSettings != null) {
				var hasDacSettings = managedSettings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;
				if (hasDacSettings != null) {
					// DacsSettings must be set before UpdateHardware, which returns early on null.
					// UpdateValidity must run first to set the master flag that UpdateHardware
					// checks.
					DacsSettings = hasDacSettings.Dacs;
					UpdateValidity();
					UpdateHardware();
					return;
				}
			}

			// Reached when no settings match the index or they expose no DAC list.
			Invalidate();
		}

		[Export(typeof(IControlsIndexedDevice))]
		private class Factory : IControlsIndexedDevice {
			public Factory() {}

			/// <summary>
			/// The new instance is not stored here. Its event handlers on devicesSource still
			/// reference it.
			/// </summary>
			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, PRIRORA.IODevice.ActivatorContextRegistryTree devicesSource, int managedDeviceIndex) {
				AssignerRegularity regularity;
				int functionIndex, functionSubIndex;
				portDriver.GetAssignerFunctionArguments(out regularity, out functionIndex, out functionSubIndex);
				new PortDacGainFunction(regularity, functionIndex, functionSubIndex, devicesSource, managedDeviceIndex);
			}
		}

		private void UpdateValidity() {
			UpdateInputValidity();
			UpdateOutputValidity();
		}

		private void UpdateInputValidity() {
			var device = ManagedDevice;
			HostIsMasterOfManagedDevice = device != null && device.InsertStreamAndTestStream.HasFlag(PRIRORA.SolraLor.SignalFlows.In);

			var validity = HostIsMasterOfManagedDevice ? InputValidity.Assigned : InputValidity.NotAssigned;
			GenericAssignerFunction.SetInputValidity(validity, true);
		}

		private void UpdateOutputValidity() {
			var device = ManagedDevice;
			var validity = device != null && device.InsertStreamAndTestStream.HasFlag(PRIRORA.SolraLor.SignalFlows.Out) ? OutputValidity.Assigned : OutputValidity.NotAssigned;
			GenericAssignerFunction.SetOutputValidity(validity, true);
		}

		private void Invalidate() {
			DacsSettings = null;
			HostIsMasterOfManagedDevice = false;
			GenericAssignerFunction.SetValidity(false);
			// The DAC list and master flag are cleared so later UpdateHardware calls do nothing.
			base.UnregisterDeployment();
		}

		protected override void UpdateHardware() {
			if (!HostIsMasterOfManagedDevice) { return; }

			var dacsSettings = this.DacsSettings;
			if (dacsSettings == null) { return; }

			var device = ManagedDevice;
			if (device == null) { return; }

			// One settings object holding the current value is sent to each DAC index, so 4 DACs
			// get PublishResource calls for indices 0 through 3.
			var settings = new DacSettings { Gain = CheckXmlFile.RealValue };

			for (var i = 0; i < dacsSettings.Length; i++) {
				device.PublishResource(i, settings);
			}
		}

		private bool IsManagedDevice(DeviceSettings settings) {
			var index = settings.Index;
			var expected = deviceIndex;
			// The null check keeps a device with no index from matching deviceIndex 0, since
			// GetValueOrDefault returns 0 for null.
			return index.GetValueOrDefault() == expected && index != null;
		}

		private readonly PRIRORA.IODevice.ActivatorContextRegistryTree devices;
		private readonly int deviceIndex;

	}
}
