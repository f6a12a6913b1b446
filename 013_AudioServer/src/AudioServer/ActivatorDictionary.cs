/*
 * Immutable composite key made of device type, window layout, parameter type and function index.
 * Equality and hashing cover all four fields, so equal instances hash alike and can be used as
 * dictionary or set keys.
 */
using System;
using PRIRORA.NetworkTypes.OSC;

namespace AudioServer
{
    class ActivatorDictionary : IEquatable<ActivatorDictionary>
    {
        readonly OscDeviceType deviceType;
        readonly WindowLayout layout;
        readonly ParameterType parameterType;
        readonly int functionIndex;

        public int FunctionIndex => functionIndex;

        public ActivatorDictionary( OscDeviceType deviceType, WindowLayout layout, ParameterType parameterType, int functionIndex )
        {
            this.deviceType = deviceType;
            this.layout = layout;
            this.parameterType = parameterType;
            this.functionIndex = functionIndex;
        }

        public bool Equals( ActivatorDictionary other )
        {
            if (other is null) return false;
            if (ReferenceEquals( this, other )) return true;

            return deviceType == other.deviceType && layout == other.layout && parameterType == other.parameterType && FunctionIndex == other.FunctionIndex;
        }

        public override bool Equals( object obj )
        {
            if (obj is null) return false;
            if (ReferenceEquals( this, obj )) return true;
            // The exact runtime-type check means an instance of a derived class never equals a
            // base instance, even with the same fields.
            if (obj.GetType() != GetType()) return false;

            return Equals( ( ActivatorDictionary )obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field. For example, values 1,
                // 2, 3, 4 give 1*397^2=399, then 399*397^3=158400, then 158400*397^4=62884804.
                // Unchecked lets large products wrap instead of throwing.
                return ( ( ( int )deviceType * 397 ^ ( int )layout ) * 397 ^ ( int )parameterType ) * 397 ^ FunctionIndex;
            }
        }
    }
}
