/*
 * Exposes one DAC channel to the network by pairing the channel's name memory with the gain
 * parameters from its plugin settings word. Incoming DacSettings become set requests for only the
 * fields that are present, and each name or gain update is reported back as a DacSettings carrying
 * just that value. Channels are built through Create, which makes the settings words for every
 * channel and passes them to the card driver before wrapping them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.UtilsLib;
using Dac = PRIRORA.IOCard.Dac;
using IODevice = PRIRORA.IODevice;
using SolraLor = PRIRORA.SolraLor;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.IOCard
{
    internal class DacIO : CardIO<NetworkTypes.IODevice.DacSettings>
    {
        /// <summary>
        /// Keyed by parameter id; the same instances go to the base class as an array, and this
        /// class disposes them.
        /// </summary>
        private readonly Dictionary<Dac.ParameterId, IODevice.Parameter.DeviceParameter> _parameters;
        private IODevice.Memory.NameStringInMemory _nameInMemory;

        private DacIO( int index, IODevice.DeviceIO device, IODevice.Memory.NameStringInMemory nameInMemory, Dictionary<Dac.ParameterId, IODevice.Parameter.DeviceParameter> parameters ) : base( index, device, parameters.Values.ToArray() )
        {
            // Handlers are attached last because AddHandlers reads both NameInMemory and the gain
            // entry in _parameters.
            NameInMemory = nameInMemory;
            _parameters = parameters;
            AddHandlers();
        }
        public IODevice.Memory.NameStringInMemory NameInMemory { get { return _nameInMemory; } private set { _nameInMemory = value; } }
        /// <summary>
        /// The dictionary indexer throws if the key is absent, and the as cast yields null if the
        /// entry is not a GainDeviceParameter.
        /// </summary>
        internal GainDeviceParameter GainParameter { get { return _parameters[Dac.ParameterId.Gain] as GainDeviceParameter; } }
        internal GainDeviceParameter AchievedGainParameter { get { return _parameters[Dac.ParameterId.AchievedGain] as GainDeviceParameter; } }
        public override NetworkTypes.IODevice.DacSettings Settings
        {
            get
            {
                // After disposal the name memory is null, so no snapshot is built.
                if ( Disposed )
                    return null;
                return new NetworkTypes.IODevice.DacSettings
                {
                    Name = NameInMemory.Value,
                    Gain = GainParameter.FormattedValue
                };
            }
        }
        private void AddHandlers()
        {
            NameInMemory.ValueUpdated += NameInMemory_ValueUpdated;
            GainParameter.ValueUpdated += GainParameter_ValueUpdated;
        }
        /// <summary>
        /// Returns false only for disposal or null input. A true result means the requests were
        /// issued; the result of RequestSet is not checked.
        /// </summary>
        public override bool ApplySettings( NetworkTypes.IODevice.DacSettings settings )
        {
            if ( Disposed )
                return false;
            if ( settings == null )
                return false;
            if ( settings.FieldIsSet( NetworkTypes.IODevice.DacSettings.Fields.Name ) )
                NameInMemory.RequestSet( settings.Name );
            if ( settings.FieldIsSet( NetworkTypes.IODevice.DacSettings.Fields.Gain ) )
                GainParameter.RequestSet( settings.Gain );
            return true;
        }
        protected override void Dispose( bool disposing )
        {
            try
            {
                if ( disposing )
                {
                    IODevice.Memory.NameStringInMemory nameInMemory = NameInMemory;
                    if ( nameInMemory != null )
                    {
                        nameInMemory.Dispose();
                        NameInMemory = null;
                    }
                    _parameters.Values.DisposeAll();
                }
            }
            finally
            {
                // Base disposal runs even if disposing the name memory or a parameter throws.
                base.Dispose( disposing );
            }
        }
        public static DacIO[] Create( CardDriver cardDriver, IODevice.DeviceIO[] deviceIos, IODevice.Memory.NameStringInMemory[] nameMemories )
        {
            // Each settings word takes its device's position as its index, cast to ushort, so
            // device i maps to the word at offset 18 + i.
            DacPluginSettings[] pluginSettings = deviceIos.Select( ( device, index ) => new DacPluginSettings( cardDriver, (ushort)index ) ).ToArray();
            cardDriver.DisableSelection( pluginSettings );
            // nameMemories is indexed in step with deviceIos, so it needs at least as many
            // entries.
            return deviceIos.Select( ( device, index ) => new DacIO( index, device, nameMemories[index], pluginSettings[index].ParameterMap ) ).ToArray();
        }
        private void NameInMemory_ValueUpdated( object sender, SolraLor.ParameterValueEventArgs<string> e )
        {
            // Carries only the new name; the gain is left out.
            SettingChanged( new NetworkTypes.IODevice.DacSettings { Name = e.Value } );
        }
        private void GainParameter_ValueUpdated( object sender, SolraLor.ParameterValueUpdatedEventArgs<double> e )
        {
            SettingChanged( new NetworkTypes.IODevice.DacSettings { Gain = e.Value } );
        }
    }
}
