/*
 * Controls an ADC channel's high-sensitivity flag as a boolean parameter with inverted native
 * encoding, in which true is stored as 0 and false as 1. Set requests convert the value and pass
 * it to the owning plugin settings word under that word's lock, and current values are read back
 * from the same word. Once disposed, the parameter drops its plugin and both paths return false.
 */
using System;
using System.Diagnostics;
using NetServerParameter = PRIRORA.SolraLor.Parameters;
using Adc = PRIRORA.IOCard.Adc;
using IODevice = PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    internal sealed class HighSensitivityParameter : InvertedBoolDeviceParameter
    {
        public const bool _defaultValue = false;
        private AdcPluginSettings _plugin;
        internal HighSensitivityParameter( AdcPluginSettings plugin ) : base( plugin )
        {
            _plugin = plugin;
            // The default false converts to native 1, which sets bit 14 in the plugin word.
            InitialiseFormattedValue( _defaultValue );
        }
        public override string Name { get { return Adc.ParameterId.HighSensitivity.ToString(); } }

        protected override bool SetValueInHost( bool value )
        {
            // Copied locally so that the null check and the use see the same reference even if
            // Dispose clears the field.
            AdcPluginSettings plugin = _plugin;
            if ( null == plugin )
                return false;
            UInt16 nativeValue;
            if ( !ConvertFormattedValueToNativeValue( value, out nativeValue ) )
                return false;
            // This is the same lock that ProcessNewWordFromMemory holds, so a set and an incoming
            // word do not interleave.
            lock ( plugin.LockObject )
            {
                if ( !plugin.SetHighSensitivityInMemory( nativeValue ) )
                {
                    Trace.TraceEvent( TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value );
                    return false;
                }
            }
            return true;
        }
        public override void BuildNetParameter()
        {
            NetParameter = new NetServerParameter.BoolParameter( Name, this );
        }
        public override bool GetCurrentNativeValue( out UInt16 nativeValue )
        {
            nativeValue = 0;
            AdcPluginSettings plugin = _plugin;
            if ( null == plugin )
                return false;
            // Yields 0 or 0x4000, and the inverted conversion reads any nonzero value as false.
            return plugin.GetHighSensitivityInMemory( out nativeValue );
        }
        protected override void Dispose( bool disposing )
        {
            try
            {
                if ( disposing )
                {
                    _plugin = null;
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
        public override string ToString()
        {
            return String.Format( "{0}.HighSensitivityParameter[{1}]", _plugin, FormattedValue );
        }
    }

    /// <summary>
    /// Maps native zero to true and any nonzero value to false, and maps formatted true to 0 and
    /// false to 1. For example, 0x4000 reads as false, which converts back to 1.
    /// </summary>
    internal abstract class InvertedBoolDeviceParameter : PRIRORA.IOCard.BoolDeviceParameter
    {
        protected InvertedBoolDeviceParameter( IODevice.Parameter.IHostsDeviceParameters parameters ) : base( parameters ) {}
        public override bool ConvertNativeValueToFormattedValue( UInt16 nativeValue, out bool formattedValue )
        {
            formattedValue = ( 0 == nativeValue );
            return true;
        }
        public override bool ConvertFormattedValueToNativeValue( bool formattedValue, out UInt16 nativeValue )
        {
            nativeValue = (UInt16)( ( formattedValue ) ? 0 : 1 );
            return true;
        }
    }
}
