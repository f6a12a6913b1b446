using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.GenericFunctionLib;

namespace RouterCard.GenericControl
{
    /// <summary>
    ///     A multi channel <see cref="GenericFunction"/> connected to a
    ///     BulkIO <see cref="DacSettings.Gain"/>.
    /// </summary>
    internal sealed class ToolbarQueueDatabaseEditor : MultiDacGainFunction
    {
        readonly DeviceCollection devices;
        readonly int deviceIndex;

        /// <summary>
        ///     Flag indiciating if this device is the master of the managed
        ///     DAC settings.
        /// </summary>
        bool isMaster;

        /// <summary>
        ///     Initialize a new <see cref="ToolbarQueueDatabaseEditor"/>
        /// </summary>
        /// <param name="regularity">The regularity of the function.</param>
        /// <param name="type">The type of the function.</param>
        /// <param name="assignerId">The PRIRORA.Assigner ID of the function.</param>
        /// <param name="devices">The devices connected to the port.</param>
        /// <param name="deviceIndex">The index of the managed device.</param>
        public ToolbarQueueDatabaseEditor(AssignerRegularity regularity, int type, int assignerId, DeviceCollection devices, int deviceIndex)
            : base($"PortDacGain{deviceIndex + 1}", regularity, type, assignerId)
        {
            this.devices = devices;
            this.deviceIndex = deviceIndex;

            this.devices.CollectionChanged += DeviceIndex_Changed;
            this.devices.SettingsChanged += DeviceIndex_SettingsChanged;
            // Run once by hand so the initial state matches the collection already present; the
            // events only report later changes.
            DeviceIndex_Changed(this.devices, EventArgs.Empty);
        }


        /// <summary>
        ///     The managed device.
        /// </summary>
        DeviceDriverBase device => devices.GetDevice(deviceIndex);

        /// <summary>
        ///     Flag indiciating if this device is the master of the managed
        ///     DAC settings.
        /// </summary>
        bool IsMaster
        {
            get { return isMaster; }
            set { isMaster = value; }
        }


        /// <summary>
        ///     Handles <see cref="DeviceCollection.CollectionChanged"/>
        ///     of <see cref="devices"/>.
        /// </summary>
        void DeviceIndex_Changed(object sender, EventArgs e)
        {
            DeviceIndex_FindDevice();
        }


        /// <summary>
        ///     Handles <see cref="DeviceCollection.SettingsChanged"/>
        ///     of <see cref="devices"/>.
        /// </summary>
        void DeviceIndex_SettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings events fire for every device on the port; only the managed index is
            // handled.
            if (e.DeviceIndex != deviceIndex)
                return;


            DeviceSettings deviceSettings = e.Settings as DeviceSettings;
            if (deviceSettings != null)
            {
                // Only a change in the host's Rx or Tx flow can change master or output state, so
                // other settings skip the validity update.
                if (deviceSettings.HostHasRx != null || deviceSettings.HostHasTx != null)
                {
                    ManageBehaviour();
                }
            }

            // Once the host is master, gain reports from the box are ignored so they cannot
            // overwrite the value the console is driving.
            if (isMaster)
                return;


            DacSettings dacSettings = e.Settings as DacSettings;
            if (dacSettings != null)
            {
                // Slave path: the gain reported by the box is taken as the control value without
                // writing it back to hardware, so the control follows the box instead of echoing
                // the value to it.
                SetValue(new RealValueEventArgs(dacSettings.Gain), false, default(FunctionNewValueOrigin));
            }
            else
            {
                IHasDacSettings mtrxExpSettings = e.Settings as IHasDacSettings;
                if (mtrxExpSettings != null)
                {
                    DacSettings[] dacs = mtrxExpSettings.Dacs;
                    if (dacs != null && dacs.Length > 0)
                    {
                        // With per-channel settings only the first DAC's gain is mirrored; the
                        // control holds one value for every channel, so later channels are assumed
                        // to match.
                        double value = dacs[0].Gain;
                        SetValue(new RealValueEventArgs(value), false, default(FunctionNewValueOrigin));
                    }
                }
            }
        }


        /// <summary>
        ///     Updates the managed DAC settings and <see cref="IsMaster"/>
        ///     when <see cref="devices"/> changed.
        /// </summary>
        void DeviceIndex_FindDevice()
        {
            DeviceSettings device = devices.Settings().FirstOrDefault(IsDevice);
            if (device != null)
            {
                IHasDacSettings hasDacSettings = device as IHasDacSettings;
                if (hasDacSettings != null)
                {
                    DacsSettings = hasDacSettings.Dacs;
                    // Validity and IsMaster must be set before UpdateHardware, which returns early
                    // unless the host is master.
                    ManageBehaviour();
                    UpdateHardware();
                    return;
                }
            }
            // No settings at the index, or settings without DACs, leaves the function invalid and
            // reset until the collection changes again.
            DeviceIndex_SetInvalid();
        }


        /// <summary>
        ///     Updates the input and output validity of the function from the
        ///     signal flows of the managed device.
        /// </summary>
        void ManageBehaviour()
        {
            UpdateInputValidity();
            UpdateOutputValidity();
        }


        /// <summary>
        ///     Updates <see cref="IsMaster"/> and the input validity of the
        ///     function.
        /// </summary>
        void UpdateInputValidity()
        {
            DeviceDriverBase dev = device;
            // The host is master exactly when the device has a Tx flow; a missing device is never
            // master.
            IsMaster = dev != null && dev.SignalFlows.HasFlag(SignalFlows.Tx);
            InputValidity validity = IsMaster ? InputValidity.Valid : InputValidity.Invalid;
            GenericAssignerFunction.SetInputValidity(validity, true);
        }


        /// <summary>
        ///     Updates the output validity of the function.
        /// </summary>
        void UpdateOutputValidity()
        {
            DeviceDriverBase dev = device;
            // Output is valid only while the device reports an Rx flow, so the control can show
            // the box's gain.
            OutputValidity validity = dev != null && dev.SignalFlows.HasFlag(SignalFlows.Rx) ? OutputValidity.Valid : OutputValidity.Invalid;
            GenericAssignerFunction.SetOutputValidity(validity, true);
        }


        /// <summary>
        ///     Resets the function when a valid device can not be found.
        /// </summary>
        void DeviceIndex_SetInvalid()
        {
            // Clearing DacsSettings and IsMaster stops UpdateHardware from writing to a device
            // that is gone.
            DacsSettings = null;
            IsMaster = false;

            GenericAssignerFunction.SetValidity(false);
            Reset();
        }


        protected override void UpdateHardware()
        {
            // Only the master writes gain; otherwise the box owns the value and the control just
            // mirrors it.
            if (!isMaster)
                return;


            DacSettings[] dacs = DacsSettings;
            if (dacs == null)
                return;


            DeviceDriverBase dev = device;
            if (dev == null)
                return;


            // A single DacSettings carrying only the gain is applied to every channel index, so
            // all converter channels end up at the same gain. Example: a 16-entry Dacs array gives
            // 16 ApplySettings calls, indices 0 to 15.
            DacSettings dacSettings = new DacSettings()
            {
                Gain = CurrentRealValue.RealValue
            };

            for (int i = 0; i < dacs.Length; i++)
                dev.ApplySettings(i, dacSettings);
        }


        bool IsDevice(DeviceSettings settings)
        {
            return settings.Index == deviceIndex;
        }


        /// <summary>
        ///     Handles the <see cref="IControlsIndexedDevice"/> generic control.
        /// </summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class SelectionLoaderDatabaseEditor : IControlsIndexedDevice
        {
            /// <summary>
            ///     Creates a <see cref="ToolbarQueueDatabaseEditor"/> for the
            ///     indexed device connected to the provided port.
            /// </summary>
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
            {
                AssignerRegularity regularity;
                int type, assignerId;
                port.GetAssignerFunctionArguments(out regularity, out type, out assignerId);

                // The instance is not stored; the event handlers it attaches to devices keep it
                // alive.
                new ToolbarQueueDatabaseEditor(regularity, type, assignerId, devices, deviceIndex);
            }
        }
    }
}
