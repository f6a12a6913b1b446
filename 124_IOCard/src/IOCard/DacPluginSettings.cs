/*
 * Holds one DAC channel's 14-bit gain word in card memory and keeps it in step with two
 * parameters: the gain a client asks for and the gain read back. Gain requests reach the word
 * through SetGainInMemory. Each word read from memory goes through ProcessNewWordFromMemory, which
 * updates the achieved gain and then either adopts the word or writes the last accepted value
 * back. The word sits at AddressInHostMemory + 18 + channel index.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IOCard;
using Dac = PRIRORA.IOCard.Dac;
using IODevice = PRIRORA.IODevice;
using NetServerParameter = PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    internal sealed class DacPluginSettings : IODevice.Memory.WordInMemory, IHostsGainParameters, IODevice.Parameter.IHostsDeviceParameters
    {
        /// <summary>
        /// Keeps the low 14 bits, values 0 to 16383, which matches the linear range of
        /// DacGainParameter.
        /// </summary>
        private const UInt16 _wordMask = 0x3FFF;
        private readonly object _accessWord = new Object();
        private readonly CardDriver _cardDriver;
        private readonly UInt16 _deviceIndex;
        private readonly bool _writeBackOnUpdate;
        private readonly GainDeviceParameter _gainParameter;
        private readonly AchievedGainDeviceParameter _achievedGainParameter;
        /// <summary>
        /// Holds the last value accepted or written; it is read under _accessWord through Value.
        /// </summary>
        private UInt16 _currentValue;

        public DacPluginSettings( CardDriver cardDriver, UInt16 directory ) : base( cardDriver.CardHost, CreateMemoryAddress( cardDriver, directory ) )
        {
            _cardDriver = cardDriver;
            _deviceIndex = directory;
            _gainParameter = new DacGainParameter( this );
            _achievedGainParameter = new AchievedGainDeviceParameter( this, Dac.ParameterId.AchievedGain.ToString() );
            _writeBackOnUpdate = true;
            UInt16 temp;
            // Seeds the word from the gain parameter's initial formatted value, 0 dB relative,
            // before InitialiseMemory, so memory starts from that default.
            _gainParameter.ConvertFormattedValueToNativeValue( _gainParameter.FormattedValue, out temp );
            _currentValue = temp;
            InitialiseMemory();
        }
        private static UInt32 CreateMemoryAddress( CardDriver cardDriver, UInt16 deviceIndex )
        {
            // For example, channel 2 sits at AddressInHostMemory + 20.
            return Convert.ToUInt32( cardDriver.AddressInHostMemory + 18 + deviceIndex );
        }
        public Dictionary<Dac.ParameterId, IODevice.Parameter.DeviceParameter> ParameterMap
        {
            get
            {
                return
                    new Dictionary<Dac.ParameterId, IODevice.Parameter.DeviceParameter>
                    {
                        {Dac.ParameterId.Gain, _gainParameter},
                        {Dac.ParameterId.AchievedGain, _achievedGainParameter}
                    };
            }
        }
        /// <summary>
        /// Lists only the gain parameter, while ParameterMap also carries the achieved gain.
        /// </summary>
        public override IODevice.Parameter.DeviceParameter[] DeviceParameters
        {
            get { return new IODevice.Parameter.DeviceParameter[] { _gainParameter }; }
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

        object IHostsGainParameters.LockObject
        {
            get { return _accessWord; }
        }
        
        public UInt16 MemoryLinearGainValue { get { return Value; } }

        public IODevice.IProvidesOperatingLevel OperatingLevel
        {
            get { return _cardDriver.CardHost.OperatingLevel; }
        }
        public GainDeviceParameter InputGainParameter
        {
            get { return _gainParameter; }
        }
        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get { return _achievedGainParameter; }
        }

        bool IHostsGainParameters.SetGainInMemory( UInt16 value )
        {
            if ( !_writeBackOnUpdate )
                return true;
            if ( !CanBeWrittenTo )
                return false;
            // The cached value is updated before the write, so after a failed write it still holds
            // the new value.
            _currentValue = value;
            IODevice.Memory.IWritesMemory writer = MemoryWriter;
            if ( writer == null || !writer.WriteMemory( LocalAddress, _currentValue ) )
                return false;
            return true;
        }
        bool IHostsGainParameters.ReadGainFromMemory( out UInt16 value )
        {
            return ReadValueFromMemory( out value );
        }

        protected override void ProcessNewWordFromMemory( UInt16 newWord )
        {
            UInt16 gainOffsetWord = (UInt16)( newWord & _wordMask );
            // Runs outside the lock and before any check, so the achieved gain tracks every word
            // read, including words the gain parameter rejects.
            _achievedGainParameter.ProcessNativeValue( gainOffsetWord );
            lock ( _accessWord )
            {
                // Compares the unmasked word, so a change in only the top two bits still counts as
                // new.
                if ( _currentValue == newWord )
                    return;
                // Once the gain parameter accepts the masked value, the raw word becomes the
                // current value and nothing is written.
                if ( _gainParameter.ProcessNativeValue( gainOffsetWord ) )
                {
                    _currentValue = newWord;
                    return;
                }
                // On rejection the last accepted word is written back over memory. If memory is
                // not writable or has no writer, the rejected word stays in memory.
                if ( CanBeWrittenTo )
                {
                    var writer = MemoryWriter;
                    if ( null != writer )
                        writer.WriteMemory( LocalAddress, _currentValue );
                }
            }
        }
        protected override void Dispose( bool disposing )
        {
            try
            {
                if ( disposing )
                {
                    // The plugin owns both parameters and disposes them here; base disposal runs
                    // in finally even if one of them throws.
                    _gainParameter.Dispose();
                    _achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
        public override string ToString()
        {
            return String.Format( "{0}.Dac[{1}]GainWord[@{2}][v:{3}]", _cardDriver, _deviceIndex, LocalAddress, _currentValue );
        }
        NetServerParameter.Families IODevice.Parameter.IHostsDeviceParameters.Family { get { return NetServerParameter.Families.Parent; } }
    }
}
