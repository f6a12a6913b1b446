using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.RalneRen;

namespace RouterCard.GenericControl
{
    /// <summary>
    /// Provides real-value control of the multi-DAC Stage Box gain.
    /// </summary>
    internal sealed class PortDacGainFunction : MultiDacGainFunction
    {



        /// <summary>
        ///     Gets the devices.
        /// </summary>
        /// <value>
        ///     The devices.
        /// </value>
        private DeviceCollection Devices { get; }
        /// <summary>
        ///     Gets the device index.
        /// </summary>
        /// <value>
        ///     The device index.
        /// </value>
        private int DeviceIndex { get; }
        /// <summary>
        ///     Gets the device driver.
        /// </summary>
        /// <value>
        ///     The device driver.
        /// </value>
        private DeviceDriverBase Device
        {
            get { return Devices.GetDevice(DeviceIndex); }
        }
        private bool hostIsMasterOfManagedDevice;
        /// <summary>
        ///     Gets or sets a value indicating whether this instance is master.
        /// </summary>
        /// <value>
        ///    <c>true</c> if this instance is master; otherwise, <c>false</c>.
        /// </value>
        private bool HostIsMasterOfManagedDevice
        {
            get { return hostIsMasterOfManagedDevice; }
            set { hostIsMasterOfManagedDevice = value; }
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="T:PortDacGainFunction" /> class.
        /// </summary>
        /// <param name="assignerRegularity">The assigner regularity.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="devices">The devices.</param>
        /// <param name="deviceIndex">The device index.</param>
        public PortDacGainFunction(AssignerRegularity assignerRegularity, int rowIndex, int columnIndex,DeviceCollection devices, int deviceIndex) : base("PortDacGain" + (deviceIndex+1), assignerRegularity, rowIndex, columnIndex)
        {

            Devices = devices;
            DeviceIndex = deviceIndex;
            // Both handlers stay attached for the lifetime of the collection, which keeps this
            // instance alive after the factory drops its reference.
            Devices.CollectionChanged += Devices_CollectionChanged;
            Devices.SettingsChanged += Devices_SettingsChanged;
            // Picks up any device already present when the port is wired up.
            RefreshDeviceGain();

        }
        /// <summary>
        ///     Handles the CollectionChanged event of the Devices control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Devices_CollectionChanged(object sender, EventArgs e)
        {

            RefreshDeviceGain();

        }
        /// <summary>
        ///     Handles the SettingsChanged event of the Devices control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SettingsEventArgs" /> instance containing the event data.</param>
        private void Devices_SettingsChanged(object sender, SettingsEventArgs e)
        {

            // Settings events fire for every device in the collection; only the one at this index
            // matters here.
            if (e.DeviceIndex != DeviceIndex) return;

            if (e.Settings is DeviceSettings)
            {

                DeviceSettings typedSettings = e.Settings as DeviceSettings;

                // Capabilities are only re-checked when a host direction flag is carried in this
                // update; a null flag means it was left unchanged.
                if (typedSettings.HostHasRx != null || typedSettings.HostHasTx != null)
                {

                    CheckCapabilities();

                }

            }

            // Once the host is master, the device settings are not copied back into the control,
            // so the console value stays the single source.
            if (HostIsMasterOfManagedDevice) return;

            if (e.Settings is DacSettings)
            {

                DacSettings typedSettings = e.Settings as DacSettings;

                SetValue(new RealValueEventArgs(typedSettings.Gain));

            }
            else
            {

                if (e.Settings is IHasDacSettings)
                {

                    var typedSettings = e.Settings as IHasDacSettings;

                    DacSettings[] dacSettingsList = typedSettings.Dacs;

                    // An empty or missing DAC list leaves the current value untouched.
                    if (dacSettingsList != null && dacSettingsList.Length > 0)
                    {

                        // All DACs are set to the same gain by UpdateHardware, so the first one
                        // stands for the whole group.
                        double typedSettingsGain = dacSettingsList[0].Gain;

                        SetValue(new RealValueEventArgs(typedSettingsGain));

                    }
                }
            }



        }
        /// <summary>
        ///     Refreshes the device gain property.
        /// </summary>
        private void RefreshDeviceGain()
        {

            // Looks up the managed device by its settings index, not by position in the
            // collection.
            var typedSettings = Devices.Settings().FirstOrDefault(IsManagedDevice);

            if (typedSettings != null)
            {

                var typedSetting = typedSettings as IHasDacSettings;

                if (typedSetting != null)
                {

                    // The DAC array is kept so UpdateHardware knows how many DACs to write.
                    DacsSettings = typedSetting.Dacs;

                    // Capabilities must be set before UpdateHardware, since it returns early
                    // unless the host is master.
                    CheckCapabilities();

                    UpdateHardware();

                    return;

                }

            }

            // No settings or no DAC support for this index makes the control invalid and resets
            // it.
            ClearDeviceData();

        }

        /// <summary>
        ///     Checks the master value input and local processed value output capabilities.
        /// </summary>
        private void CheckCapabilities()
        {

            CheckMasterValueInputCapabilities();

            CheckLocalProcessedValueOutputCapabilities();

        }

        /// <summary>
        ///     Checks the master value input capabilities.
        /// </summary>
        private void CheckMasterValueInputCapabilities()
        {

            // Reads the device fresh on every check, since the collection can change after
            // construction; a missing device counts as not mastered.
            DeviceDriverBase device = Device;

            // A device with an input signal flow is driven by this host, so the console value is
            // pushed to it rather than taken from it.
            HostIsMasterOfManagedDevice = device != null && device.SignalFlows.HasFlag(SignalFlows.Input);

            // While the host is master the console may not feed a value in; otherwise it accepts
            // any input and only mirrors the device.
            InputValidity inputValidity = HostIsMasterOfManagedDevice ? InputValidity.AcceptNone : InputValidity.AcceptAll;

            GenericAssignerFunction.SetInputValidity(inputValidity, true);

        }

        /// <summary>
        ///     Checks the local processed value output capabilities.
        /// </summary>
        private void CheckLocalProcessedValueOutputCapabilities()
        {

            DeviceDriverBase device = Device;

            // The console shows a processed value only when the device has an output signal flow;
            // otherwise there is nothing to display.
            OutputValidity outputValidity = device != null && device.SignalFlows.HasFlag(SignalFlows.Output) ? OutputValidity.LocalOnly : OutputValidity.None;

            GenericAssignerFunction.SetOutputValidity(outputValidity, true);

        }
        /// <summary>
        ///     Clears the data structures when the device information is undefined.
        /// </summary>
        private void ClearDeviceData()
        {

            DacsSettings = null;

            // Cleared so that UpdateHardware will not write to a device that has gone.
            HostIsMasterOfManagedDevice = false;

            GenericAssignerFunction.SetValidity(false);

            Reset();

        }

        /// <summary>
        ///     Updates the DAC gain for all of the multi-DAC DAC settings.
        /// </summary>
        protected override void UpdateHardware()
        {

            if (!HostIsMasterOfManagedDevice) return;

            DacSettings[] dacSettingsList = DacsSettings;

            if (dacSettingsList == null) return;

            DeviceDriverBase device = Device;

            if (device == null) return;

            // One settings object holding only the gain is shared by every DAC write; for three
            // DACs this calls ApplySettings with indexes 0, 1 and 2.
            DacSettings typedSettings = new DacSettings() {Gain = CurrentRealValue.RealValue};

            for (int j = 0; j < dacSettingsList.Length; j++)
            {

                device.ApplySettings(j, typedSettings);

            }

        }
        private bool IsManagedDevice(DeviceSettings settings)
        {

            return settings.Index == DeviceIndex;

        }

        [Export(typeof(IControlsIndexedDevice))]
        class Factory : IControlsIndexedDevice
        {

            public Factory()
            {

            }

            /// <summary>
            ///     Instantiates real generic control functions.
            /// </summary>
            /// <param name="port">The MADI port.</param>
            /// <param name="devices">The devices in the card.</param>
            /// <param name="deviceIndex">Index of the device.</param>
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
            {

                // The port supplies the assigner regularity and the row and column used to place
                // the control.
                port.GetAssignerFunctionArguments(out var assignerRegularity, out var arg3, out var arg4);

                // The instance is not stored; it stays reachable through the collection event
                // handlers.
                new PortDacGainFunction(assignerRegularity, arg3, arg4, devices, deviceIndex);

            }



        }

    }
}
