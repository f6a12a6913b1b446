/*
 * Binds one device of a DeviceCollection, chosen by index, to a DAC gain assigner function. The
 * constructor subscribes to the collection's change and settings events and then refreshes, which
 * either loads the device's DAC settings or invalidates the function. Settings events for the same
 * index recompute input and output validity from the device's Rx and Tx signal flows. While the
 * Rx-derived flag is false, they copy the reported gain into the function's value. While it is
 * true, UpdateHardware writes the current gain to every DAC of the device instead.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using MultiDacGainFunction = PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using IControlsIndexedDevice = PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice;
using Extensions = PRIRORA.BulkIO.GenericControl.Extensions;

namespace RouterCard.GenericControl
{
    internal sealed class PortDacGainFunction : MultiDacGainFunction
    {
        private readonly DeviceCollection devices;

        private readonly int deviceIndex;

        /// <summary>
        /// Set only from the device's Rx flow in UpdateInputValidity and cleared by Invalidate. It
        /// decides whether gain flows from the function to the hardware or from the device's
        /// settings into the function.
        /// </summary>
        private bool hostIsMasterOfManagedDevice;

        /// <summary>
        /// The function name uses the one-based index, so index 0 gives "PortDacGain1".
        /// </summary>
        public PortDacGainFunction(AssignerRegularity regularity, int assignerIndex, int assignerSubIndex, DeviceCollection deviceCollection, int index)
            : base("PortDacGain" + (index + 1), regularity, assignerIndex, assignerSubIndex)
        {
            this.devices = deviceCollection;
            this.deviceIndex = index;

            this.devices.CollectionChanged += this.OnDevicesChanged;
            this.devices.SettingsChanged += this.OnDeviceSettingsChanged;

            // Runs after both subscriptions, so the initial state comes from the collection as it
            // is now.
            this.RefreshDevice();
        }

        private DeviceDriverBase Device => this.devices.GetDevice(this.deviceIndex);

        private bool HostIsMasterOfManagedDevice
        {
            get { return hostIsMasterOfManagedDevice; }
            set { hostIsMasterOfManagedDevice = value; }
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            this.RefreshDevice();
        }

        private void OnDeviceSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings events carry the index of the device they belong to. Those for other
            // devices are ignored.
            if (e.DeviceIndex != this.deviceIndex)
            {
                return;
            }

            if (e.Settings is DeviceSettings settings)
            {
                // Validity is recomputed only when the event actually reports an Rx or Tx flag.
                if (settings.HostHasRx != null || settings.HostHasTx != null)
                {
                    this.UpdateValidity();
                }
            }

            // When the host drives the device, incoming gain settings must not overwrite the
            // function's own value.
            if (this.HostIsMasterOfManagedDevice)
            {
                return;
            }

            if (e.Settings is DacSettings dacSettings)
            {
                this.SetValue(new RealValueEventArgs(dacSettings.Gain));
            }
            else if (e.Settings is IHasDacSettings hasDacSettings)
            {
                var dacs = hasDacSettings.Dacs;
                // A null or empty array skips the update. Otherwise only the first DAC's gain is
                // mirrored.
                if (dacs?.Length > 0)
                {
                    var gain = dacs[0].Gain;
                    this.SetValue(new RealValueEventArgs(gain));
                }
            }
        }

        private void RefreshDevice()
        {
            // With no settings whose Index matches, this is null, which fails the pattern below
            // and leads to Invalidate.
            var deviceSettings = this.devices.Settings().FirstOrDefault(this.IsOwnDevice);
            if (deviceSettings is IHasDacSettings hasDacSettings)
            {
                this.DacsSettings = hasDacSettings.Dacs;
                this.UpdateValidity();
                this.UpdateHardware();
            }
            else
            {
                this.Invalidate();
            }
        }

        private void UpdateValidity()
        {
            this.UpdateInputValidity();
            this.UpdateOutputValidity();
        }

        private void UpdateInputValidity()
        {
            var device = this.Device;
            this.HostIsMasterOfManagedDevice =
                device?.SignalFlows.HasFlag(SignalFlows.Rx) == true;

            var validity = this.HostIsMasterOfManagedDevice ? InputValidity.Hard : InputValidity.No;
            this.GenericAssignerFunction.SetInputValidity(validity);
        }

        private void UpdateOutputValidity()
        {
            var device = this.Device;
            var validity = device?.SignalFlows.HasFlag(SignalFlows.Tx) == true ? OutputValidity.Hard : OutputValidity.No;
            this.GenericAssignerFunction.SetOutputValidity(validity);
        }

        private void Invalidate()
        {
            this.DacsSettings = null;
            this.HostIsMasterOfManagedDevice = false;
            this.GenericAssignerFunction.SetValidity(false);
            this.Reset();
        }

        protected override void UpdateHardware()
        {
            if (!this.HostIsMasterOfManagedDevice)
            {
                return;
            }

            var dacsSettings = this.DacsSettings;
            if (dacsSettings == null)
            {
                return;
            }

            var dev = this.Device;
            if (dev == null)
            {
                return;
            }

            // One settings object carries the gain for all DACs. For example, three DACs receive
            // ApplySettings for indices 0, 1 and 2 with the same gain.
            var settings = new DacSettings { Gain = this.CurrentRealValue.RealValue };
            for (var index = 0; index < dacsSettings.Length; index++)
            {
                dev.ApplySettings(index, settings);
            }
        }

        private bool IsOwnDevice(DeviceSettings settings)
        {
            return settings.Index == this.deviceIndex;
        }

        [Export(typeof(IControlsIndexedDevice))]
        private class Factory : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
            {
                // The assigner regularity and indices are derived from the port, so each port
                // gives its functions distinct assigner slots.
                Extensions.GetAssignerFunctionArguments(port, out var assignerRegularity, out var assignerIndex, out var assignerSubIndex);
                // The instance is not stored here. The handlers attached in its constructor are
                // the references that tie it to the collection.
                new PortDacGainFunction(assignerRegularity, assignerIndex, assignerSubIndex, devices, deviceIndex);
            }
        }
    }
}
