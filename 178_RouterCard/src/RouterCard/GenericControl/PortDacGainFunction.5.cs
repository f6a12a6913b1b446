/*
 * Maintains a DAC gain control for one device index on a port and keeps it in step with that
 * device's settings in both directions. The constructor subscribes to the collection's change and
 * settings events and runs Synchronize. Synchronize looks up the device's settings, takes their
 * DAC array, recomputes validity and pushes the gain. Settings events recompute validity and,
 * while the host is not master, copy the reported gain into the value. UpdateHardware writes the
 * current gain to every DAC slot, but only while the host is master. The hostIsMaster flag, set by
 * UpdateInputValidity and cleared by Invalidate, decides which direction applies.
 */
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using System;
using System.Linq;
using System.ComponentModel.Composition;

namespace RouterCard.GenericControl
{
    internal sealed class PortDacGainFunction : MultiDacGainFunction
    {
        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        /// <summary>
        /// Set only in UpdateInputValidity and Invalidate, and read by the settings handler and
        /// UpdateHardware.
        /// </summary>
        private bool hostIsMaster;

        public PortDacGainFunction(AssignerRegularity flags, int child, int portIndex, DeviceCollection deviceCollection, int index)
            : base("PortDacGain" + (index + 1), flags, child, portIndex)
        {
            devices = deviceCollection;
            deviceIndex = index;

            devices.CollectionChanged += OnCollectionChanged;
            devices.SettingsChanged += OnSettingsChanged;

            // Runs once at construction so the initial validity and gain match the settings
            // already in the collection.
            Synchronize();
        }

        #region internal properties

        /// <summary>
        /// Looked up again on each access and may be null, so every caller checks for that.
        /// </summary>
        private DeviceDriverBase Device { get { return devices.GetDevice(deviceIndex); } }
        private bool HostIsMasterOfManagedDevice { get { return hostIsMaster; } set { hostIsMaster = value; } }

        #endregion

        #region EventHandler

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // only if it's me
            if (e.DeviceIndex != deviceIndex)
                return;

            var settingsTx = e.Settings as DeviceSettings;
            // This runs before the master check because it refreshes the master flag that the
            // check reads.
            if (settingsTx != null && (settingsTx.HostHasRx != null || settingsTx.HostHasTx != null))
                UpdateValidity();

            // we don't accept updates from foreign networks
            // the other-involved AssignFunction will listen directly via IIODevice (prev. line)
            if (HostIsMasterOfManagedDevice)
                return;

            // A plain DacSettings takes precedence. For stage-box settings only the first DAC's
            // gain is used, and a null or empty DAC array leaves the value unchanged.
            var settings = e.Settings as PRIRORA.NetworkTypes.IODevice.DacSettings;
            if (settings != null)
            {
                SetValue(new RealValueEventArgs(settings.Gain));
                return;
            }

            var SB_Settings = e.Settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;

            if (SB_Settings != null)
            {
                if (SB_Settings.Dacs != null && SB_Settings.Dacs.Length > 0)
                {
                    var gain = SB_Settings.Dacs[0].Gain;
                    SetValue(new RealValueEventArgs(gain));
                }
                return;
            }
        }
        #endregion

        #region Sync

        /// <summary>
        /// config registering
        /// </summary>
        private void Synchronize()
        {
            // Takes the first settings entry whose Index equals this function's device index.
            var network_settings = devices.Settings().FirstOrDefault(IsOwnSettings);
            if (network_settings != null)
            {
                var stageBox_settings = network_settings as IHasDacSettings;
                if (stageBox_settings != null)
                {
                    DacsSettings = stageBox_settings.Dacs;
                    UpdateValidity();
                    UpdateHardware();
                    return;
                }
            }
            // Reached when no settings match or when the match carries no DAC array.
            Invalidate();
        }

        private void UpdateValidity()
        {
            UpdateInputValidity();
            UpdateOutputValidity();
        }

        private void UpdateInputValidity()
        {
            var net = Device;
            // The host counts as master only when the device exists and its signal flows include
            // Rx. That makes the input Driven; otherwise it is Free.
            HostIsMasterOfManagedDevice = net != null && net.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Rx);
            var ioOp = HostIsMasterOfManagedDevice ? InputValidity.Driven : InputValidity.Free;
            GenericAssignerFunction.SetInputValidity(ioOp);
        }

        private void UpdateOutputValidity()
        {
            var net = Device;
            // Output is forwarded only when the device exists and its signal flows include Tx.
            var ioOp = net != null && net.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Tx) ? OutputValidity.DriverForward : OutputValidity.None;
            GenericAssignerFunction.SetOutputValidity(ioOp);
        }

        private void Invalidate()
        {
            DacsSettings = null;
            HostIsMasterOfManagedDevice = false;
            GenericAssignerFunction.SetValidity(false);
            Reset();
        }

        protected override void UpdateHardware()
        {
            // While not master, the device's own settings drive the value, so nothing is written
            // back.
            if (!HostIsMasterOfManagedDevice)
                return;

            var dacs_settings = DacsSettings;
            if (dacs_settings == null)
                return;

            var dev = Device;
            if (dev == null)
                return;

            // One settings object is reused for every slot. With four DACs, ApplySettings is
            // called for indices 0 to 3 with the same gain.
            var settings = new DacSettings { Gain = CurrentRealValue.RealValue };
            for (int i = 0; i < dacs_settings.Length; i++)
            {
                dev.ApplySettings(i, settings);
            }
        }

        /// <summary>
        /// determine whether the setting has an effect on us.
        /// </summary>
        private bool IsOwnSettings(DeviceSettings settings)
        {
            return settings.Index == deviceIndex;
        }

        #endregion

        #region <IControlsIndexedDevice>
        /// <summary>
        /// Exported through MEF. The created instance is not stored here; its constructor's event
        /// subscriptions are what reference it.
        /// </summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class IndexedDeviceControl : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection deviceCollection, int index)
            {
                AssignerRegularity flags; int child; int portIndex;
                port.GetAssignerFunctionArguments(out flags, out child, out portIndex);
                new PortDacGainFunction(flags, child, portIndex, deviceCollection, index);
            }
        }
        #endregion
    }
}
