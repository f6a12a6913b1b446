/*
 * Holds one ADC channel's settings word in card memory, packing a 14-bit gain in the low bits and
 * a high-sensitivity flag in bit 14, and keeps it in step with three parameters: requested gain,
 * achieved gain and high sensitivity. Parameter changes reach memory through SetGainInMemory and
 * SetHighSensitivityInMemory, each replacing only its own part of the cached word and writing the
 * whole word back. Words read from memory are split in ProcessNewWordFromMemory and fed to the
 * parameters under the shared lock. If any part is rejected, the word is written back with only
 * the accepted parts changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IOCard;
using Adc = PRIRORA.IOCard.Adc;
using IODevice = PRIRORA.IODevice;
using Parameters = PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    internal sealed class AdcPluginSettings : IODevice.Memory.WordInMemory, IHostsGainParameters, IODevice.Parameter.IHostsDeviceParameters
    {
        /// <summary>
        /// Bit 14; bit 15 is outside both masks, so it is dropped whenever the word is rebuilt from
        /// its parts.
        /// </summary>
        private const UInt16 _highSensitivityBitMask = 0x4000;
        private const UInt16 _gainMask = 0x3FFF;
        private readonly object _accessWord = new Object();
        private CardDriver _cardDriver;
        private readonly UInt16 _index;
        private readonly bool _writeBackOnUpdate;
        private readonly HighSensitivityParameter _highSensitivityParameter;
        private readonly Adc.GainParameter _gainParameter;
        private readonly AchievedGainDeviceParameter _achievedGainParameter;
        private UInt16 _currentValue;

        /// <summary>
        /// The word's address is AddressInHostMemory + 2 + index, so index 3 sits at offset 5.
        /// </summary>
        internal AdcPluginSettings( CardDriver cardDriver, UInt16 index ) : base( cardDriver.CardHost, CreateMemoryAddress( cardDriver, index ) )
        {
            _cardDriver = cardDriver;
            _index = index;
            _highSensitivityParameter = new HighSensitivityParameter( this );
            _gainParameter = new Adc.GainParameter( this );
            // The field is typed as AchievedGainDeviceParameter but holds the ADC-specific
            // subtype.
            _achievedGainParameter = new Adc.AchievedInputGainDeviceParameter( this, Adc.ParameterId.AchievedGain.ToString() );
            _writeBackOnUpdate = true;
            UInt16 gainNativeValue;
            _gainParameter.ConvertFormattedValueToNativeValue( _gainParameter.FormattedValue, out gainNativeValue );
            UInt16 highSensitivityNativeValue;
            _highSensitivityParameter.ConvertFormattedValueToNativeValue( _highSensitivityParameter.FormattedValue, out highSensitivityNativeValue );
            // With gain native 1000 and the default high sensitivity false (native 1), the first
            // word is 1000 | 0x4000 = 17384.
            _currentValue = AddHighSensitivity( gainNativeValue, highSensitivityNativeValue );
            InitialiseMemory();
        }
        public override IODevice.Parameter.DeviceParameter[] DeviceParameters
        {
            get { return new IODevice.Parameter.DeviceParameter[] { _gainParameter, _achievedGainParameter, _highSensitivityParameter }; }
        }
        public override UInt16 Value
        {
            get
            {
                lock ( _accessWord )
                {
                    return _currentValue;
                }
            }
        }
        /// <summary>
        /// Shared with the parameters so that their writes and incoming memory words are serialised
        /// on one lock.
        /// </summary>
        public object LockObject { get { return _accessWord; } }
        public IODevice.IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                // Copied to a local because Dispose sets the field to null; after disposal this
                // returns null.
                CardDriver cardDriver = _cardDriver;
                return ( null == cardDriver ) ? null : cardDriver.CardHost.OperatingLevel;
            }
        }
        public GainDeviceParameter InputGainParameter
        {
            get { return _gainParameter; }
        }
        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get { return _achievedGainParameter; }
        }
        /// <summary>
        /// Builds a new dictionary on each call, but the parameter instances inside are shared.
        /// </summary>
        public Dictionary<Adc.ParameterId, IODevice.Parameter.DeviceParameter> ParameterMap
        {
            get
            {
                return
                    new Dictionary<Adc.ParameterId, IODevice.Parameter.DeviceParameter>
                    {
                        {Adc.ParameterId.Gain, _gainParameter},
                        {Adc.ParameterId.AchievedGain, _achievedGainParameter},
                        {Adc.ParameterId.HighSensitivity, _highSensitivityParameter }
                    };
            }
        }

        private static UInt16 AddHighSensitivity( UInt16 gain, UInt16 highSensitivity )
        {
            // Any nonzero flag sets the bit. The gain is not masked here, so a bit 14 already
            // present in it stays set even when highSensitivity is 0.
            if ( highSensitivity == 0 )
                return gain;
            return (UInt16)( gain | _highSensitivityBitMask );
        }
        private static UInt16 GetHighSensitivity( UInt16 value )
        {
            // Returns 0 or 0x4000, which the inverted conversion of HighSensitivityParameter reads
            // as true or false respectively.
            return (UInt16)( value & _highSensitivityBitMask );
        }
        private static UInt16 GetGain( UInt16 value )
        {
            return (UInt16)( value & _gainMask );
        }
        private static UInt32 CreateMemoryAddress( CardDriver cardDriver, UInt16 index )
        {
            return Convert.ToUInt32( cardDriver.AddressInHostMemory + 2 + index );
        }
        public bool SetHighSensitivityInMemory( UInt16 value )
        {
            if ( !_writeBackOnUpdate )
                return true;
            // Returning false leaves the cached word unchanged.
            if ( !CanBeWrittenTo )
                return false;
            // Only bit 14 changes; the gain bits are taken from the cached word.
            _currentValue = AddHighSensitivity( GetGain( _currentValue ), value );
            return WriteCurrentValueToMemory();
        }
        public bool GetHighSensitivityInMemory( out UInt16 value )
        {
            value = 0;
            UInt16 memoryValue;
            if ( !ReadValueFromMemory( out memoryValue ) )
                return false;
            value = GetHighSensitivity( memoryValue );
            return true;
        }
        private bool ProcessHighSensitivity( UInt16 value )
        {
            // On rejection the cached word keeps its old flag, and that old flag is what a later
            // write-back sends.
            if ( !_highSensitivityParameter.ProcessNativeValue( value ) )
                return false;
            _currentValue = AddHighSensitivity( GetGain( _currentValue ), value );
            return true;
        }
        bool IHostsGainParameters.SetGainInMemory( UInt16 value )
        {
            if ( !_writeBackOnUpdate )
                return true;
            if ( !CanBeWrittenTo )
                return false;
            _currentValue = AddHighSensitivity( value, GetHighSensitivity( _currentValue ) );
            return WriteCurrentValueToMemory();
        }
        bool IHostsGainParameters.ReadGainFromMemory( out UInt16 value )
        {
            value = 0;
            UInt16 memoryValue;
            if ( !ReadValueFromMemory( out memoryValue ) )
                return false;
            value = GetGain( memoryValue );
            return true;
        }
        private bool ProcessGain( UInt16 value )
        {
            if ( !_gainParameter.ProcessNativeValue( value ) )
                return false;
            _currentValue = AddHighSensitivity( value, GetHighSensitivity( _currentValue ) );
            return true;
        }
        protected override void ProcessNewWordFromMemory( UInt16 newWord )
        {
            Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord );
            UInt16 highSensitivityNativeValue = GetHighSensitivity( newWord );
            UInt16 gainNativeValue = GetGain( newWord );
            lock ( _accessWord )
            {
                // Both parts are processed even when the first fails, so writeBack collects a
                // rejection from either one.
                bool writeBack = !ProcessHighSensitivity( highSensitivityNativeValue );
                // Achieved gain takes the raw gain bits without validation, and its result never
                // triggers a write-back.
                AchievedGainParameter.ProcessNativeValue( gainNativeValue );
                if ( !ProcessGain( gainNativeValue ) )
                    writeBack = true;
                // Writes the cached word, which holds the accepted parts plus the previous values
                // of any rejected part, over what memory holds.
                if ( writeBack )
                    WriteCurrentValueToMemory();
            }
        }
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
            // Cleared after base disposal, so OperatingLevel returns null from then on.
            _cardDriver = null;
        }
        public override string ToString()
        {
            return String.Format( "{0}.Adc[{1}]GainWord[@{2}][v:{3}]", _cardDriver, _index, LocalAddress, _currentValue );
        }
        Parameters.Families IODevice.Parameter.IHostsDeviceParameters.Family { get { return Parameters.Families.Parent; } }
    }
}
