/*
 * Keeps the DAC gain of one indexed device in step with a generic assigner function. A
 * MEF-exported factory builds one control for each port and device index. The control subscribes
 * to the shared device collection's events, looks up the settings whose index matches its own, and
 * keeps DacsSettings, input and output validity, and the host-is-master flag current. When the Rx
 * flow flag marks the host as master, UpdateHardware writes the function's current real value as
 * the gain of every DAC on the device. Otherwise, gains reported by the device are fed back into
 * the function through DisposeContext.
 */
#pragma warning disable 1591

namespace RouterCard.GenericControl {
    
    
    /// <summary>
    /// ControlsRouterCard.PortDacGain
    /// </summary>
    internal sealed class PortDacGainControl : PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction {
        
        private readonly IODevice.AddinSerializerServerLayout devices;
        
        /// <summary>
        /// Zero-based index of the controlled device; the function name uses it plus one, so index
        /// 0 gives "PortDacGain1".
        /// </summary>
        private readonly int deviceIndex;
        
        /// <summary>
        /// Set only by UpdateInputValidity and ClearDevice; it decides whether gain flows from host
        /// to device or from device to host.
        /// </summary>
        private bool hostIsMasterOfManagedDevice;
        
        public PortDacGainControl(PRIRORA.NetworkTypes.AssignerRegularity regularity, int firstIndex, int secondIndex, IODevice.AddinSerializerServerLayout devices, int deviceIndex) : 
                base(("PortDacGain" + (deviceIndex + 1)), regularity, firstIndex, secondIndex) {
            this.devices = devices;
            this.deviceIndex = deviceIndex;
            // The handlers are attached before the first RefreshDevice, so the control already
            // reflects the current device state when construction returns.
            this.devices.filterInitialized += this.OnDevicesChanged;
            this.devices.firstKeywords += this.OnDeviceSettingsChanged;
            this.RefreshDevice();
        }
        
        private IODevice.DeviceOptionsServerLayout Device {
            get {
                return this.devices.DisableWindow(this.deviceIndex);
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
        
        private void OnDevicesChanged(object sender, System.EventArgs e) {
            this.RefreshDevice();
        }
        
        private void OnDeviceSettingsChanged(object sender, IODevice.StoreServiceServerLayout e) {
            // Setting changes for any other device index are ignored.
            if ((e.DeviceIndex != this.deviceIndex)) {
                return;
            }
            PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings = (e.Settings as PRIRORA.NetworkTypes.IODevice.DeviceSettings);
            if ((deviceSettings != null)) {
                // Validity is recomputed only when a change carries a HostHasRx or HostHasTx
                // value; other device setting changes leave it untouched.
                if (((deviceSettings.HostHasRx != null) 
                            || (deviceSettings.HostHasTx != null))) {
                    this.UpdateValidity();
                }
            }
            // While the host is master it is the source of the gain, so gain values reported by
            // the device are not taken in.
            if (this.HostIsMasterOfManagedDevice) {
                return;
            }
            // A plain DacSettings change supplies the gain directly; a stage box style change is
            // handled below, and only its first DAC's gain is used.
            PRIRORA.NetworkTypes.IODevice.DacSettings dacSettings = (e.Settings as PRIRORA.NetworkTypes.IODevice.DacSettings);
            if ((dacSettings != null)) {
                this.DisposeContext(new PRIRORA.NetworkTypes.RealValueEventArgs(dacSettings.Gain), false);
                return;
            }
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings hasDacSettings = (e.Settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings);
            if ((hasDacSettings != null)) {
                PRIRORA.NetworkTypes.IODevice.DacSettings[] dacs = hasDacSettings.Dacs;
                if (((dacs != null) 
                            && (dacs.Length > 0))) {
                    double gain = dacs[0].Gain;
                    this.DisposeContext(new PRIRORA.NetworkTypes.RealValueEventArgs(gain), false);
                }
            }
        }
        
        private void RefreshDevice() {
            System.Collections.Generic.IEnumerable<PRIRORA.NetworkTypes.IODevice.DeviceSettings> allSettings = IODevice.BookmarkCollectionServerLayout.QuoteReference(this.devices);
            // The first settings entry whose Index equals deviceIndex is used; if none matches, or
            // the match has no DAC list, the control is cleared.
            PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings = System.Linq.Enumerable.FirstOrDefault(allSettings, this.MatchesDeviceIndex);
            if ((deviceSettings != null)) {
                PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings hasDacSettings = (deviceSettings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings);
                if ((hasDacSettings != null)) {
                    // DacsSettings must be set before UpdateHardware, which returns early on null,
                    // and UpdateValidity must run first because it sets the master flag that
                    // UpdateHardware checks.
                    this.DacsSettings = hasDacSettings.Dacs;
                    this.UpdateValidity();
                    this.UpdateHardware();
                    return;
                }
            }
            this.ClearDevice();
        }
        
        private void UpdateValidity() {
            this.UpdateInputValidity();
            this.UpdateOutputValidity();
        }
        
        private void UpdateInputValidity() {
            IODevice.DeviceOptionsServerLayout settings = this.Device;
            // The host counts as master only when the device exists and its flow flags include Rx;
            // a missing device gives virtual input validity.
            this.HostIsMasterOfManagedDevice = ((settings != null) 
                        && settings.ChangeEmulator.HasFlag(PRIRORA.SolraLor.SignalFlows.Rx));
            PRIRORA.NetworkTypes.InputValidity nodeIsPhysicalHost = (this.HostIsMasterOfManagedDevice ? PRIRORA.NetworkTypes.InputValidity.Physical : PRIRORA.NetworkTypes.InputValidity.Virtual);
            this.GenericAssignerFunction.SetInputValidity(nodeIsPhysicalHost, true);
        }
        
        private void UpdateOutputValidity() {
            IODevice.DeviceOptionsServerLayout settings = this.Device;
            // Output validity is physical only when the device exists and has the Tx flow flag,
            // and virtual otherwise.
            PRIRORA.NetworkTypes.OutputValidity storeEndpoint = ((settings != null) 
                        && settings.ChangeEmulator.HasFlag(PRIRORA.SolraLor.SignalFlows.Tx) ? PRIRORA.NetworkTypes.OutputValidity.Physical : PRIRORA.NetworkTypes.OutputValidity.Virtual);
            this.GenericAssignerFunction.SetOutputValidity(storeEndpoint, true);
        }
        
        private void ClearDevice() {
            this.DacsSettings = null;
            this.HostIsMasterOfManagedDevice = false;
            // Marks the function invalid, and the master flag is cleared first so that no write to
            // hardware can follow.
            this.GenericAssignerFunction.SetValidity(false);
            this.EditBuilder();
        }
        
        protected override void UpdateHardware() {
            // Three guards must pass before hardware is written: the host is master, a DAC list is
            // known, and the device can be fetched.
            if (!this.HostIsMasterOfManagedDevice) {
                return;
            }
            PRIRORA.NetworkTypes.IODevice.DacSettings[] dacs = this.DacsSettings;
            if ((dacs == null)) {
                return;
            }
            IODevice.DeviceOptionsServerLayout device = this.Device;
            if ((device == null)) {
                return;
            }
            // One settings object carrying only Gain is built and passed for every DAC index.
            PRIRORA.NetworkTypes.IODevice.DacSettings dacSettings = new PRIRORA.NetworkTypes.IODevice.DacSettings();
            double gain = this.FreeXmlFile.RealValue;
            dacSettings.Gain = gain;
            int index;
            // For a DAC list of length 4, BuildContext is called with indices 0 to 3, each with
            // the same gain.
            for (index = 0; (index < dacs.Length); index = (index + 1)) {
                device.BuildContext(index, dacSettings);
            }
        }

        private bool MatchesDeviceIndex(PRIRORA.NetworkTypes.IODevice.DeviceSettings settings) {
            int? index = settings.Index;
            int expected = this.deviceIndex;
            // A null Index gives a GetValueOrDefault of 0 but HasValue is false, so unindexed
            // settings never match device index 0.
            return ((index.GetValueOrDefault() == expected) 
                        && index.HasValue);
        }
        
        [System.ComponentModel.Composition.ExportAttribute(typeof(PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice))]
        private class PortDacGainExporter : PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice {
            
            public PortDacGainExporter() {
            }
            
            void PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice.ProcessDeviceIndexOnPort(PRIRORA.BulkIO.PrimaryMadiPortDriver port, IODevice.AddinSerializerServerLayout devices, int deviceIndex) {
                PRIRORA.NetworkTypes.AssignerRegularity regularity;
                int firstIndex;
                int secondIndex;
                // Regularity and the two indices come from the port and pass straight to the new
                // control's base constructor.
                PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(port, out regularity, out firstIndex, out secondIndex);
                // The instance is not stored; its event subscriptions on devices keep it reachable
                // for as long as the collection is.
                new PortDacGainControl(regularity, firstIndex, secondIndex, devices, deviceIndex);
            }
        }
    }
}

#pragma warning restore 1591
