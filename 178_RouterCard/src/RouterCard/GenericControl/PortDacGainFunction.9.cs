/*
 * Exposes the DAC gain of one device in a device collection, picked by index, as an assigner
 * function. The exported provider builds one instance per device index on a port, using the
 * regularity, group and function arguments read from the port driver. The constructor subscribes
 * to the collection's change and settings events and then calls Refresh, which either loads the
 * device's DAC settings and sets validity or disables the function. When the device reports an Rx
 * signal flow, the current gain is written to every DAC; otherwise gains arriving in settings
 * events are copied into the function's value.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.SolraLor;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.Utils;

namespace RouterCard.GenericControl
{
    internal sealed class PortDacGainFunction : MultiDacGainFunction
    {
        [Export(typeof (IControlsIndexedDevice))]
        private class PortDacGainProvider : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver driver, DeviceCollection devices, int deviceIndex)
            {
                AssignerRegularity regularity;
                int groupIndex;
                int functionIndex;
                driver.GetAssignerFunctionArguments(out regularity, out groupIndex, out functionIndex);
                // The instance is not kept here; the handlers its constructor attaches to the
                // collection's events hold a reference to it.
                new PortDacGainFunction(regularity, groupIndex, functionIndex, devices, deviceIndex);
            }
        }

        private readonly DeviceCollection devices;
        private readonly int deviceIndex;

        /// <summary>
        /// Looked up on every access so it follows collection changes; it can be null, which each
        /// caller checks.
        /// </summary>
        private DeviceDriverBase Device
        {
            get { return devices.GetDevice(deviceIndex); }
        }

        public PortDacGainFunction(AssignerRegularity regularity, int groupIndex, int functionIndex, DeviceCollection deviceCollection,
            int index)
            : base("PortDacGain" + (index + 1), regularity, groupIndex, functionIndex)
        {
            devices = deviceCollection;
            deviceIndex = index;

            devices.CollectionChanged += OnCollectionChanged;
            devices.SettingsChanged += OnSettingsChanged;

            // Runs after subscribing so the initial state matches the collection.
            Refresh();
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private bool hostIsMaster;

        /// <summary>
        /// Set from the device's Rx flag in UpdateInputValidity and cleared by Disable; it decides
        /// whether gain flows to the hardware or from incoming settings.
        /// </summary>
        private bool HostIsMasterOfManagedDevice
        {
            get { return hostIsMaster; }
            set { hostIsMaster = value; }
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            if (e.DeviceIndex != deviceIndex) return;
            var deviceSettings = e.Settings as DeviceSettings;
            // Validity is recomputed only when the event carries a host Rx or Tx value.
            if (deviceSettings != null) if (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue) UpdateValidity();
            // While the host is master, UpdateHardware writes this function's value, so incoming
            // gains are not copied back into it.
            if (HostIsMasterOfManagedDevice) return;
            var dacSettings = e.Settings as DacSettings;
            if (dacSettings != null)
            {
                SetValue(new RealValueEventArgs(dacSettings.Gain), false);
            }
            else
            {
                // For settings that hold several DACs, only the first DAC's gain is taken; a null
                // or empty array leaves the value unchanged.
                var has = e.Settings as IHasDacSettings;
                if (has == null) return;
                var dacs = has.Dacs;
                if (dacs == null || dacs.Length == 0) return;
                var gain = dacs[0].Gain;
                SetValue(new RealValueEventArgs(gain), false);
            }
        }

        private void Refresh()
        {
            // Uses the first settings entry whose Index matches; if none matches, or it has no DAC
            // settings, the function is disabled.
            var source = devices.Settings().FirstOrDefault(IsManagedDevice);
            if (source != null)
            {
                var s = source as IHasDacSettings;
                if (s != null)
                {
                    DacsSettings = s.Dacs;
                    UpdateValidity();
                    UpdateHardware();
                    return;
                }
            }
            Disable();
        }

        private void UpdateValidity()
        {
            UpdateInputValidity();
            UpdateOutputValidity();
        }

        private void UpdateInputValidity()
        {
            var device = Device;
            HostIsMasterOfManagedDevice = device != null && device.SignalFlows.HasFlag(SignalFlows.Rx);

            var validity = HostIsMasterOfManagedDevice ? InputValidity.ValidIfInputSettable : InputValidity.AlwaysValid;

            GenericAssignerFunction.SetInputValidity(validity, true);
        }

        private void UpdateOutputValidity()
        {
            var device = Device;
            OutputValidity validity = device != null && device.SignalFlows.HasFlag(SignalFlows.Tx) ? OutputValidity.ValidIfHasWritables : OutputValidity.AlwaysValid;
            GenericAssignerFunction.SetOutputValidity(validity, true);
        }

        private void Disable()
        {
            DacsSettings = null;
            HostIsMasterOfManagedDevice = false;
            // Clears the DAC settings and the master flag before marking the function invalid and
            // resetting it.
            GenericAssignerFunction.SetValidity(false);
            Reset();
        }

        protected override void UpdateHardware()
        {
            if (!HostIsMasterOfManagedDevice) return;
            if (DacsSettings == null) return;
            var device = Device;
            if (device == null) return;
            // One settings object with the current gain is applied to each DAC index, e.g. two
            // DACs give calls for indexes 0 and 1.
            var settings = new DacSettings { Gain = CurrentRealValue.RealValue };
            for (int i = 0; i < DacsSettings.Length; i++) device.ApplySettings(i, settings);
        }

        private bool IsManagedDevice(DeviceSettings settings)
        {
            return settings.Index == deviceIndex;
        }
    }	
}
