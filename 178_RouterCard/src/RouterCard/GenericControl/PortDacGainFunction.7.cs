/*
 * Keeps one generic DAC-gain control in step with the DAC gain of one device, picked by index, in
 * a device collection. The factory builds one instance per device index on a port, and the
 * constructor subscribes to the collection's change events and then loads the current settings.
 * Settings events flow from the device into the control's value unless the host drives the device.
 * In that case UpdateHardware pushes the control's value out to every DAC of the device instead.
 * Whether the host drives the device is worked out from the device's Tx signal flow. That flag
 * gates both the incoming and the outgoing path.
 */
namespace RouterCard.GenericControl {
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.IODevice.StageBox;
    using PRIRORA.RouterCard.GenericControl.Functions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    internal sealed class PortDacGainFunction : MultiDacGainFunction {

        private readonly DeviceCollection devices;

        private readonly int deviceIndex;

        /// <summary>
        /// Cached result of the last input-validity check: true only when the managed device is
        /// present and reports a Tx signal flow. Invalidate resets it to false.
        /// </summary>
        private bool hostIsMasterOfManagedDevice;

        #region Public

        /// <summary>
        /// The base name is one-based, so device index 0 yields "PortDacGain1".
        /// </summary>
        public PortDacGainFunction(
        AssignerRegularity regularity,
        int assignerIndex,
        int assignerChannel,
        DeviceCollection deviceCollection,
        int managedDeviceIndex)
          : base("PortDacGain" + (managedDeviceIndex + 1), regularity, assignerIndex, assignerChannel) {
            this.devices = deviceCollection;
            this.deviceIndex = managedDeviceIndex;

            // These subscriptions are the only references the shown code keeps to a new instance,
            // so the instance stays reachable as long as the collection holds these handlers.
            this.devices.CollectionChanged += this.OnDevicesCollectionChanged;
            this.devices.SettingsChanged += this.OnDeviceSettingsChanged;

            this.RefreshFromDevice();
        }

        #endregion

        #region Non-public

        #region Members

        private DeviceDriverBase Device {
            get {
                return this.devices.GetDevice(this.deviceIndex);
            }
        }

        private bool HostIsMasterOfManagedDevice {
            get {
                return this.hostIsMasterOfManagedDevice;
            }
            set {
                this.hostIsMasterOfManagedDevice = value;
            }
        }

        #endregion

        #region Handlers

        private void OnDevicesCollectionChanged(object sender, EventArgs e) {
            this.RefreshFromDevice();
        }

        private void OnDeviceSettingsChanged(object sender, SettingsEventArgs e) {
            if (e.DeviceIndex != this.deviceIndex) {
                return;
            }

            DeviceSettings deviceSettings = e.Settings as DeviceSettings;

            if (deviceSettings != null) {
                // Validity is recomputed only when the host Rx or Tx flag is part of this change,
                // since those are what can alter the device's signal flows.
                if (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue) {
                    this.UpdateValidity();
                }
            }

            // When the host drives the device, its reported gain is not copied back, so the
            // control's own value stays authoritative for UpdateHardware.
            if (this.HostIsMasterOfManagedDevice) {
                return;
            }

            DacSettings dacSettings = e.Settings as DacSettings;

            if (dacSettings != null) {
                this.SetValue(
                    new RealValueEventArgs(
                        dacSettings.Gain),
                    false);
                return;
            }

            // For settings carrying several DACs, only the first DAC's gain becomes the control
            // value; a null or empty array leaves the value unchanged.
            IHasDacSettings hasDacSettings = e.Settings as IHasDacSettings;

            if (hasDacSettings != null) {
                DacSettings[] dacs = hasDacSettings.Dacs;

                if (dacs != null && dacs.Length != 0) {
                    double gain = dacs[0].Gain;

                    this.SetValue(
                        new RealValueEventArgs(gain),
                        false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Takes the first settings entry whose Index equals this device index. Without one, or if
        /// that entry has no DAC settings, the function is invalidated.
        /// </summary>
        private void RefreshFromDevice() {
            DeviceSettings deviceSettings = this.devices.Settings().FirstOrDefault(this.IsManagedDeviceSettings);

            if (deviceSettings != null) {
                IHasDacSettings hasDacSettings = deviceSettings as IHasDacSettings;

                if (hasDacSettings != null) {
                    this.DacsSettings = hasDacSettings.Dacs;
                    this.UpdateValidity();
                    // Runs after UpdateValidity so that the host-master flag is current before
                    // UpdateHardware checks it.
                    this.UpdateHardware();
                    return;
                }
            }

            this.Invalidate();
        }

        private void UpdateValidity() {
            this.UpdateInputValidity();
            this.UpdateOutputValidity();
        }

        private void UpdateInputValidity() {
            DeviceDriverBase device = this.Device;
            // Tx on the device means the host sends to it; this is the sole source of the master
            // flag.
            this.HostIsMasterOfManagedDevice = device != null && device.SignalFlows.HasFlag(SignalFlows.Tx);

            InputValidity validity = this.HostIsMasterOfManagedDevice ? InputValidity.Optional : InputValidity.Invalid;

            this.GenericAssignerFunction.SetInputValidity(
                validity,
                true);
        }

        private void UpdateOutputValidity() {
            DeviceDriverBase device = this.Device;

            // Output is offered only for a device with an Rx flow; a missing device makes both
            // input and output invalid.
            OutputValidity validity = device != null && device.SignalFlows.HasFlag(SignalFlows.Rx)
                ? OutputValidity.Optional
                : OutputValidity.Invalid;

            this.GenericAssignerFunction.SetOutputValidity(
                validity,
                true);
        }

        private void Invalidate() {
            this.DacsSettings = null;

            this.HostIsMasterOfManagedDevice = false;

            this.GenericAssignerFunction.SetValidity(false);

            this.Reset();
        }

        /// <summary>
        /// Writes only when the host is master, DAC settings are loaded and the device exists. Any
        /// of these missing makes it a silent no-op.
        /// </summary>
        protected override void UpdateHardware() {
            if (!this.HostIsMasterOfManagedDevice) {
                return;
            }

            DacSettings[] dacs = this.DacsSettings;

            if (dacs == null) {
                return;
            }

            DeviceDriverBase device = this.Device;

            if (device == null) {
                return;
            }

            // One settings object carrying only the gain is applied to each DAC index. For three
            // DACs and value 0.5, indices 0, 1 and 2 all receive gain 0.5; an empty array applies
            // nothing.
            DacSettings settings = new DacSettings { Gain = this.CurrentRealValue.RealValue };

            for (int index = 0; index < dacs.Length; index++) {
                device.ApplySettings(index, settings);
            }
        }

        private bool IsManagedDeviceSettings(DeviceSettings settings) {
            int? index = settings.Index;
            int expected = this.deviceIndex;

            // The HasValue check keeps a null Index, which GetValueOrDefault turns into 0, from
            // matching device index 0.
            return index.GetValueOrDefault() == expected && index.HasValue;
        }

        #endregion
    
        /// <summary>
        /// Exported through MEF as an IControlsIndexedDevice, so a composition container can
        /// discover it without a direct reference.
        /// </summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class PortDacGainFunctionFactory : IControlsIndexedDevice {

            public PortDacGainFunctionFactory() {
            }

            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(
            PrimaryMadiPortDriver port,
            DeviceCollection devices,
            int deviceIndex) {
                AssignerRegularity regularity;
                int assignerIndex, assignerChannel;
                port.GetAssignerFunctionArguments(out regularity, out assignerIndex, out assignerChannel);
                // The assigner arguments come from the port, so all instances built for one port
                // share them and differ only by device index.
                new PortDacGainFunction(regularity, assignerIndex, assignerChannel, devices, deviceIndex);
            }
        }
    }
}
