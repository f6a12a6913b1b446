/*
 * Keeps one indexed device's DAC gain in step with a generic control function. The constructor
 * subscribes to the device collection's events and refreshes at once, taking the device's DAC
 * settings or disabling the control when it has none. Device-side settings changes recompute
 * validity and, while the host is not master, copy the device's gain into the control value. While
 * the host is master, UpdateHardware writes the current gain to every DAC. A nested exported class
 * builds an instance each time a device index is processed on a port.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace RouterCard.GenericControl
{
    internal sealed class MethodLoaderDirectoryManager : MultiDacGainFunction
    {
        private readonly DeviceCollection deviceCollection;
        private readonly int deviceIndex;
        private bool hostIsMasterOfManagedDevice;

        /// <summary>
        /// The base name uses a one-based index, so deviceIndex 0 yields "PortDacGain1".
        /// </summary>
        public MethodLoaderDirectoryManager(AssignerRegularity AssignerRegularity, int FirstAddress, Int32 RootLog, DeviceCollection DeviceCollection, int deviceIndex)
            : base("PortDacGain" + (deviceIndex + 1), AssignerRegularity, FirstAddress, RootLog)
        {
            this.deviceCollection = DeviceCollection;
            this.deviceIndex = deviceIndex;

            // The collection's event handlers reference this instance; the creator keeps no
            // reference of its own.
            this.deviceCollection.CollectionChanged += this.OnCollectionChanged;
            this.deviceCollection.SettingsChanged += this.OnSettingsChanged;
            this.RefreshDevice();
        }

        private DeviceDriverBase ManagedDevice => this.deviceCollection.GetDevice(this.deviceIndex);
        private bool HostIsMasterOfManagedDevice { get { return this.hostIsMasterOfManagedDevice; } set { this.hostIsMasterOfManagedDevice = value; } }

        private void OnCollectionChanged(object sender, EventArgs e) { this.RefreshDevice(); }
        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Events for other device indices are ignored.
            if (e.DeviceIndex != this.deviceIndex) return;

            // Validity is recomputed only when the settings carry a host Rx or Tx value.
            if (e.Settings is DeviceSettings deviceSettings)
                if (deviceSettings.HostHasRx != null || deviceSettings.HostHasTx != null)
                    this.UpdateValidity();

            // While the host is master, gains reported by the device are not copied into the
            // control value.
            if (this.HostIsMasterOfManagedDevice) return;

            if (e.Settings is DacSettings dacSettings) { this.SetValue(new RealValueEventArgs(dacSettings.Gain), false); return; }

            if (e.Settings is IHasDacSettings stageBox)
            {
                var dacSettingsArray = stageBox.Dacs;
                // Only the first DAC's gain is mirrored; a null or empty array leaves the value
                // unchanged.
                if (dacSettingsArray != null && dacSettingsArray.Length != 0)
                {
                    var gain = dacSettingsArray[0].Gain;
                    this.SetValue(new RealValueEventArgs(gain), false);
                }
            }
        }
        private void RefreshDevice()
        {
            // When no settings match the index, FirstOrDefault gives null, the pattern fails and
            // the control is disabled.
            var deviceSettings = this.deviceCollection.Settings().FirstOrDefault(this.IsManagedDevice);
            if (deviceSettings is IHasDacSettings stageBox)
            {
                this.DacsSettings = stageBox.Dacs;
                this.UpdateValidity();
                this.UpdateHardware();
            }
            else
                this.Disable();
        }
        private void UpdateValidity()
        {
            UpdateInputValidity();
            UpdateOutputValidity();
        }
        private void UpdateInputValidity()
        {
            var deviceDriver = this.ManagedDevice;
            // This flag gates both UpdateHardware and the gain mirroring in OnSettingsChanged; it
            // is true only with a driver whose flows include Outgoing.
            this.HostIsMasterOfManagedDevice = deviceDriver != null && deviceDriver.SignalFlows.HasFlag(SignalFlows.Outgoing);
            var inputValidity = this.HostIsMasterOfManagedDevice ? InputValidity.Valid : InputValidity.Invalid;
            this.GenericAssignerFunction.SetInputValidity(inputValidity, true);
        }
        private void UpdateOutputValidity()
        {
            var deviceDriver = this.ManagedDevice;
            // Output is valid only when a driver exists and its flows include Receiver.
            var outputValidity = deviceDriver != null && deviceDriver.SignalFlows.HasFlag(SignalFlows.Receiver) ? OutputValidity.Valid : OutputValidity.Invalid;
            this.GenericAssignerFunction.SetOutputValidity(outputValidity, true);
        }
        private void Disable()
        {
            // With DacsSettings null and the master flag false, UpdateHardware returns early until
            // the next successful refresh.
            DacsSettings = null;
            HostIsMasterOfManagedDevice = false;
            this.GenericAssignerFunction.SetValidity(false);
            this.Reset();
        }
        protected override void UpdateHardware()
        {
            if (!this.HostIsMasterOfManagedDevice) return;

            var dacsSettings = this.DacsSettings;
            if (dacsSettings == null) return;

            var deviceDriver = this.ManagedDevice;
            if (deviceDriver == null) return;

            // One settings object carries the current gain to each DAC index; with three DACs,
            // indices 0, 1 and 2 all get the same gain.
            var settings = new DacSettings { Gain = this.CurrentRealValue.RealValue };

            for (var index = 0; index < dacsSettings.Length; index++)
                deviceDriver.ApplySettings(index, settings);
        }
        private bool IsManagedDevice(DeviceSettings deviceSettings) => deviceSettings.Index == this.deviceIndex;

        [Export(typeof(IControlsIndexedDevice))]
        private class DeviceIndexController : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver madiPortDriver, DeviceCollection deviceDriver, int deviceIndex)
            {
                // The assigner arguments come from the port driver, so every instance on a port
                // shares them.
                madiPortDriver.GetAssignerFunctionArguments(out var AssignerRegularity, out var firstAddress, out var rootLog);
                new MethodLoaderDirectoryManager(AssignerRegularity, firstAddress, rootLog, deviceDriver, deviceIndex);
            }
        }
    }
}
