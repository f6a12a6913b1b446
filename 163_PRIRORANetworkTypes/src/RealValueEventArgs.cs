using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using PRIRORA.UtilsLib;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Type representing an upstream (entire firmware to mixer) message indicating that a real value
    /// has been received in response to a prepare command.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(DisplayRealValueEventArgs))]
    [ProtoInclude(101, typeof(InputRealValueEventArgs))]
    [ProtoInclude(102, typeof(CustomStringRealValueEventArgs))]
    public class RealValueEventArgs : ValueEventArgs
    {
        /// <summary>The Received Value</summary>
        [DataMember]
        [ProtoMember(1)]
        public readonly double RealValue;

        /// <summary>
        /// Parameterless constructor for deserialisers, which leaves RealValue at 0.
        /// </summary>
        public RealValueEventArgs()
        {
        }

        public RealValueEventArgs(double realValue)
        {
            // NaN is rejected, but both infinities are allowed, and ToDisplayString shows them as
            // "∞" and "-∞".
            PriroraAssert.Assert(!double.IsNaN(realValue), "realValue should always be a valid number (or infinity)");
            RealValue = realValue;
        }

        public RealValueEventArgs(double realValue, short surfaceId)
            : this(realValue)
        {
            SurfaceId = surfaceId;
        }

        public int RealValueAsInt
        {
            get
            {
                // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4. It throws
                // OverflowException for infinities or values outside the int range.
                return Convert.ToInt32(RealValue);
            }
        }

        /// <summary>
        /// This may include extra surface/seat info, so it's not a suitable
        /// "DeepEqual" check like is used when Action Results are received
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + RealValue.ToString();
        }

        public override string ToDisplayString()
        {
            var globalization = new System.Globalization.NumberFormatInfo
            { 
                NegativeInfinitySymbol = "-∞",
                PositiveInfinitySymbol = "∞"
            };
            // Two fixed decimals, so 1.005 can display as "1.00" or "1.01" depending on its binary
            // representation.
            return RealValue.ToString("F2", globalization);
        }

        public bool Equals(RealValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            // Exact type match keeps a subclass instance from equalling a base instance that has
            // the same value.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // double.Equals treats NaN as equal to NaN, unlike the == operator.
            return RealValue.Equals(other.RealValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return Equals(obj as RealValueEventArgs);
        }

        public override int GetHashCode()
        {
            return RealValue.GetHashCode();
        }
    }
}
