/*
 * Drives the DAC gain of one device index in a DeviceCollection; a factory exported with MEF
 * creates one instance per indexed device on a port. Setup finds the settings whose Index matches,
 * stores their DAC array and derives input and output validity from the device's signal flows. If
 * the host flows to the device, the current value is written to every DAC. Otherwise, incoming
 * settings events copy the device's gain into the function. Collection changes repeat the whole
 * setup. If no settings match, or they carry no DACs, the function is invalidated and reset.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace RouterCard.GenericControl
{
    internal sealed class PortDacGainFunction : MultiDacGainFunction
    {
        #region Non-public Fields

        private readonly DeviceCollection devices;
        private readonly int deviceIndex;

        #endregion Non-public Fields

        #region Constructors

        public PortDacGainFunction(AssignerRegularity regularity, int regular, int functionIndex, DeviceCollection deviceCollection, int index)
            : base( "PortDacGain" + (index + 1), regularity, regular, functionIndex)
        {
            devices = deviceCollection;
            deviceIndex = index;

            devices.CollectionChanged += DevicesOnCollectionChanged;
            devices.SettingsChanged += DevicesOnSettingsChanged;

            // Performs the initial sync after both handlers are attached.
            UpdateFromSettings();
        }

        #endregion Constructors

        #region Non-public Properties

        /// <summary>
        /// Looked up on every access, so it can be null when no device sits at this index. Each
        /// caller checks for that.
        /// </summary>
        private DeviceDriverBase Context => devices.GetDevice( deviceIndex);
        /// <summary>
        /// Set only by UpdateInputValidity and cleared by Invalidate. It decides whether gain flows
        /// from the function to the device or the other way.
        /// </summary>
        private bool HostIsMasterOfManagedDevice { get; set; }

        #endregion Non-public Properties

        #region Hook Method Handlers

        private void DevicesOnCollectionChanged(object sender, EventArgs e)
        {
            UpdateFromSettings();
        }

        private void DevicesOnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // The collection raises events for every device; only this instance's index matters
            // here.
            if( e.DeviceIndex != deviceIndex)
                return;

            var deviceSettings = e.Settings as DeviceSettings;
            if( deviceSettings != null && (deviceSettings.HostHasRx != null || deviceSettings.HostHasTx != null)) // If Host Rx or Tx has changed, re-evaluate Input/Output validity
                UpdateValidity();

            // While the host drives the device, device-reported gains must not overwrite the
            // function's own value.
            if( HostIsMasterOfManagedDevice)
                return;

            var dacSettings = e.Settings as DacSettings;
            if( dacSettings != null)
            {
                SetValue(new RealValueEventArgs(dacSettings.Gain)); // Update Function with new Settings
                return;
            }

            var hasDacSettings = e.Settings as IHasDacSettings;
            if( hasDacSettings != null)
            {
                // Only the first DAC's gain is mirrored into the function; a null or empty array
                // leaves the value unchanged.
                DacSettings[] dacs = hasDacSettings.Dacs;
                if( dacs != null && dacs.Length > 0)
                {
                    double gain = dacs[0].Gain;
                    SetValue(new RealValueEventArgs(gain)); // Update Function with new Settings
                }
            }
        }

        #endregion Hook Method Handlers

        #region Non-public Methods

        private void UpdateFromSettings()
        {
            // Picks the first settings whose Index equals this instance's device index, through
            // IsManagedDevice.
            DeviceSettings deviceSettings = devices.Settings().FirstOrDefault(IsManagedDevice);
            if( deviceSettings != null)
            {
                var hasDacSettings = deviceSettings as IHasDacSettings;
                if( hasDacSettings != null)
                {
                    // DacsSettings must be stored before UpdateHardware, which returns early on
                    // null. Validity must come first too, because it sets the flag UpdateHardware
                    // checks.
                    DacsSettings = hasDacSettings.Dacs;
                    UpdateValidity();
                    UpdateHardware();
                }
                else
                    Invalidate();
            }
            else
                Invalidate();
        }

        private void UpdateValidity()
        {
            UpdateInputValidity();
            UpdateOutputValidity();
        }

        private void UpdateInputValidity()
        {
            DeviceDriverBase context = Context;
            // A null context gives false, because the comparison with true fails on null.
            HostIsMasterOfManagedDevice = context?.SignalFlows.HasFlag( SignalFlows.HostToDevice) == true;

            InputValidity inputValidity = HostIsMasterOfManagedDevice ? InputValidity.ValidIfGroupMaster : InputValidity.NeverValid;
            GenericAssignerFunction.SetInputValidity( inputValidity, true);
        }

        private void UpdateOutputValidity()
        {
            DeviceDriverBase context = Context;

            // An output is offered only when the device sends signal to the host.
            OutputValidity outputValidity = context?.SignalFlows.HasFlag( SignalFlows.DeviceToHost) == true ? OutputValidity.OutputOption1 : OutputValidity.NeverValid;
            GenericAssignerFunction.SetOutputValidity(outputValidity, true);
        }

        private void Invalidate()
        {
            // Clearing the flag and the DAC array makes UpdateHardware a no-op until settings are
            // found again.
            DacsSettings           = null;
            HostIsMasterOfManagedDevice = false;
            GenericAssignerFunction.SetValidity(false);
            Reset();
        }

        protected override void UpdateHardware()
        {
            if( !HostIsMasterOfManagedDevice)
                return;

            var dacsSettings       = DacsSettings;
            if( dacsSettings == null)
                return;

            var context = Context;
            if( context == null)
                return;

            // One settings object carries the current value and is applied to every DAC. With 4
            // DACs, ApplySettings runs for indexes 0 to 3 with the same gain.
            var dacSettings       = new DacSettings { Gain = CurrentRealValue.RealValue };

            for( int index = 0; index < dacsSettings.Length; index++)
                context.ApplySettings( index, dacSettings);
        }

        private bool IsManagedDevice(DeviceSettings target)
        {
            // Matches on the device index alone.
            return target.Index == deviceIndex;
        }

        #endregion Non-public Methods

        #region Nested Classes

        [Export( typeof( IControlsIndexedDevice))]
        private class PortDacGainFunctionFactory : IControlsIndexedDevice
        {
            public PortDacGainFunctionFactory()
            {
                // Empty.
            }

            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, DeviceCollection deviceCollection, int index)
            {
                portDriver.GetAssignerFunctionArguments(out AssignerRegularity regularity, out int regular, out int functionIndex);
                // The instance is not stored here. The constructor's event subscriptions leave the
                // device collection holding references to it.
                var gainFunction = new PortDacGainFunction(regularity, regular, functionIndex, deviceCollection, index);
            }
        }

        #endregion Nested Classes
    }
}
