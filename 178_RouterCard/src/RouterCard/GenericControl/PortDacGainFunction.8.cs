/*
 * Keeps a DAC gain control in step with one device, picked by its index in a device collection.
 * The constructor subscribes to collection and settings changes, then reads the current settings
 * at once. Each collection change re-reads that device's settings: it stores the device's DAC
 * array, or clears the control when there is none. While the host transmits to the device, the
 * host is master and the control's value is written to each of the device's DACs. Otherwise,
 * incoming settings for the device set the control's value. A MEF-exported factory creates an
 * instance for each device index it is given.
 */
namespace RouterCard.GenericControl {
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard.GenericControl.Functions;
    using DeviceSettings = PRIRORA.NetworkTypes.IODevice.DeviceSettings;
    using IHasDacSettings = PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;
    using DacSettings = PRIRORA.NetworkTypes.IODevice.DacSettings;

    sealed class PortDacGainFunction : MultiDacGainFunction {
        private readonly DeviceCollection devices;
        private readonly int managedDeviceIndex;

        public PortDacGainFunction( AssignerRegularity regularity, int bits, int deviceIndex, DeviceCollection devices, int managedDeviceIndex ) :
        base( $"PortDacGain{managedDeviceIndex + 1}", regularity, bits, deviceIndex ) {
            this.devices = devices;
            this.managedDeviceIndex = managedDeviceIndex;

            // The factory keeps no reference to the new instance, so these subscriptions on the
            // collection are what keep it reachable.
            this.devices.CollectionChanged += this.DevicesCollectionChangedHandler;
            this.devices.SettingsChanged += this.DeviceSettingsChangedHandler;

            // Runs after both fields are assigned, because reading settings and validity both
            // depend on them.
            this.ReadManagedDeviceSettings();
        }

        private DeviceDriverBase ManagedDevice => this.devices.GetDevice( this.managedDeviceIndex );

        /// <summary>
        /// Decides the direction of sync: master pushes the control value to the device, slave
        /// takes the value from the device.
        /// </summary>
        private Boolean HostIsMasterOfManagedDevice { get; set; }

        private void DevicesCollectionChangedHandler( Object sender, EventArgs e )
        {
            this.ReadManagedDeviceSettings();
        }

        private void DeviceSettingsChangedHandler( Object sender, SettingsEventArgs e )
        {
            // Settings events for other devices are ignored.
            if( e.DeviceIndex != this.managedDeviceIndex )
            {
                return;
            }

            DeviceSettings settings = e.Settings as DeviceSettings;
            if( settings != null )
            {
                // Validity is recomputed only when the settings carry host Rx or Tx information,
                // since only those affect it.
                if( settings.HostHasRx.HasValue || settings.HostHasTx.HasValue )
                {
                    this.UpdateValidity();
                }
            }

            // As master, the host's value wins, so device reports are not copied back over it.
            if( this.HostIsMasterOfManagedDevice )
            {
                return;
            }

            DacSettings dacSettings = e.Settings as DacSettings;
            if( dacSettings != null )
            {
                this.SetValue( new RealValueEventArgs( dacSettings.Gain ), false );
                return;
            }

            IHasDacSettings anyDacSettings = e.Settings as IHasDacSettings;
            if( anyDacSettings != null )
            {
                DacSettings[] dacs = anyDacSettings.Dacs;
                if( ( dacs != null ) && ( dacs.Length > 0 ) )
                {
                    // Only the first DAC's gain is shown; gains of -6 and 0 make the control read
                    // -6.
                    Double firstGain = dacs[ 0 ].Gain;
                    this.SetValue( new RealValueEventArgs( firstGain ), false );
                }
            }
        }

        private void ReadManagedDeviceSettings()
        {
            // Picks the first settings entry whose Index equals the managed index.
            DeviceSettings deviceSettings = this.devices.Settings().FirstOrDefault( this.IsManagedDeviceSettings );
            if( deviceSettings != null )
            {
                IHasDacSettings anyDacSettings = deviceSettings as IHasDacSettings;
                if( anyDacSettings != null )
                {
                    // Order matters: UpdateHardware needs both the stored DACs and the master flag
                    // that UpdateValidity sets.
                    this.DacsSettings = anyDacSettings.Dacs;
                    this.UpdateValidity();
                    this.UpdateHardware();
                    return;
                }
            }

            // Reached when the device has no settings or its settings carry no DACs.
            this.ClearManagedDevice();
        }

        private void UpdateValidity()
        {
            this.UpdateInputValidity();
            this.UpdateOutputValidity();
        }

        private void UpdateInputValidity()
        {
            DeviceDriverBase device = this.ManagedDevice;
            // Host transmitting to the device (Tx) makes the host master; a missing device counts
            // as slave.
            this.HostIsMasterOfManagedDevice = ( ( device != null ) && device.SignalFlows.HasFlag( SignalFlows.Tx ) );

            InputValidity inputValidityOfGenericAssignerFunction = this.HostIsMasterOfManagedDevice ? InputValidity.Master : InputValidity.Slave;
            this.GenericAssignerFunction.SetInputValidity( inputValidityOfGenericAssignerFunction, true );
        }

        private void UpdateOutputValidity()
        {
            DeviceDriverBase device = this.ManagedDevice;
            // Output is master only when the device reports the Rx flow.
            OutputValidity outputValidityOfGenericAssignerFunction = ( ( device != null ) && device.SignalFlows.HasFlag( SignalFlows.Rx ) ) ? OutputValidity.Master : OutputValidity.Slave;
            this.GenericAssignerFunction.SetOutputValidity( outputValidityOfGenericAssignerFunction, true );
        }

        private void ClearManagedDevice()
        {
            this.DacsSettings = null;
            this.HostIsMasterOfManagedDevice = false;

            ( ( DisableableAssignerFunction )this.GenericAssignerFunction ).SetValidity( false );
            // Resets only after the function is marked invalid and the DACs and master flag are
            // cleared.
            this.Reset();
        }

        protected override void UpdateHardware()
        {
            // Writes happen only as master, with known DACs and a device still present.
            if( !this.HostIsMasterOfManagedDevice )
            {
                return;
            }

            DacSettings[] dacSettings = this.DacsSettings;
            if( dacSettings == null )
            {
                return;
            }

            DeviceDriverBase device = this.ManagedDevice;
            if( device == null )
            {
                return;
            }

            // One settings object carrying the current gain is shared by all DAC indices.
            DacSettings newSettings = new DacSettings
            {
                Gain = this.CurrentRealValue.RealValue
            };

            // With four DACs this applies the same gain at indices 0 through 3.
            for( Int32 i = 0; i < dacSettings.Length; i++ )
            {
                device.ApplySettings( i, newSettings );
            }
        }

        private Boolean IsManagedDeviceSettings( DeviceSettings settings )
        {
            return settings.Index == this.managedDeviceIndex;
        }

        [ Export( typeof( IControlsIndexedDevice ) ) ]
        class Factory : IControlsIndexedDevice {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort( PrimaryMadiPortDriver port, DeviceCollection devices, Int32 deviceIndexOnPort ) {
                AssignerRegularity psuAssignerRegularity;
                Int32 psuBits;
                Int32 deviceIndex;
                // The port supplies the regularity, bit count and device index for the assigner
                // function.
                port.GetAssignerFunctionArguments( devices, out psuAssignerRegularity, out psuBits, out deviceIndex );
                new PortDacGainFunction( psuAssignerRegularity, psuBits, deviceIndex,
                    devices, deviceIndexOnPort );
            }
        }
    }
}
