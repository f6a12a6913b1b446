/*
 * Holds one stereo meter reading as a value compared by content: left and right level, peak and
 * overload flag. The constructor fills all six values at once; after that they change only through
 * deserialization, as the setters are private. Equality and hashing both use all six fields, so
 * two readings with identical numbers count as the same value.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// Raw values directly from the DAW I/O.
    /// If any value is out-of-range, it will be clipped again when transforming it to <see cref="DawStereoMeterValue"/>.
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DawStereoMeterValueEventArgs : ValueEventArgs
    {
        public DawStereoMeterValueEventArgs(
            int leftMeterLevel, int leftPeakLevel, bool leftOverloadActive,
            int rightMeterLevel, int rightPeakLevel, bool rightOverloadActive)
        {
            LeftMeterLevel = leftMeterLevel;
            LeftPeakLevel = leftPeakLevel;
            LeftOverloadActive = leftOverloadActive;
            RightMeterLevel = rightMeterLevel;
            RightPeakLevel = rightPeakLevel;
            RightOverloadActive = rightOverloadActive;
        }

        /// <summary>
        /// Default constructor required for protobuf serialization
        /// </summary>
        public DawStereoMeterValueEventArgs()
        {
        }

        /// <summary>
        /// The ProtoMember tags fix each field's position in the serialized form, so renumbering
        /// them breaks reading data written earlier; their order differing from the constructor's
        /// parameter order does not matter.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int LeftMeterLevel { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int RightMeterLevel { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public int LeftPeakLevel { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public int RightPeakLevel { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public bool LeftOverloadActive { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public bool RightOverloadActive { get; private set; }

        public bool Equals(DawStereoMeterValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance even with matching levels.
            if (other.GetType() != GetType())
            {
                return false;
            }
            return LeftMeterLevel.Equals(other.LeftMeterLevel)
                && RightMeterLevel.Equals(other.RightMeterLevel)
                && LeftPeakLevel.Equals(other.LeftPeakLevel)
                && RightPeakLevel.Equals(other.RightPeakLevel)
                && LeftOverloadActive.Equals(other.LeftOverloadActive)
                && RightOverloadActive.Equals(other.RightOverloadActive);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            // Any other object type becomes null through the as cast and so compares unequal.
            return Equals(obj as DawStereoMeterValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-xor chain wrap on overflow instead of throwing; the two
            // bools contribute their own hash codes.
            unchecked
            {
                var hashCode = LeftMeterLevel;
                // For left level 1 and right level 2 this step gives (1*397)^2 = 399.
                hashCode = (hashCode * 397) ^ RightMeterLevel;
                hashCode = (hashCode * 397) ^ LeftPeakLevel;
                hashCode = (hashCode * 397) ^ RightPeakLevel;
                hashCode = (hashCode * 397) ^ LeftOverloadActive.GetHashCode();
                hashCode = (hashCode * 397) ^ RightOverloadActive.GetHashCode();
                return hashCode;
            }
        }
    }
}
