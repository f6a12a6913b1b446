using System;
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// An identifier for a parameter of an <see cref="OscDevice"/>.
    /// </summary>
    public class DeviceParameterId : IEquatable<DeviceParameterId>
    {
        /// <summary>
        /// Constructs a new DeviceParameterId.
        /// </summary>
        public DeviceParameterId(ParameterType type, int index, bool usesDeltas = false)
        {
            ParameterType = type;
            Index = index;
            UsesDeltas = usesDeltas;
            // Only HexValue and SoftKeyBitfield parameters skip translation; every other type is
            // translated.
            IsStraightThroughValue = type == ParameterType.HexValue || type == ParameterType.SoftKeyBitfield;
        }

        /// <summary>
        /// The type of this parameter.
        /// </summary>
        public ParameterType ParameterType { get; }

        /// <summary>
        /// Indicates whether this parameter is one that should be passed straight through to the device (i.e. no translation between HEX values and floats should be applied).
        /// </summary>
        public bool IsStraightThroughValue { get; }

        /// <summary>
        /// Index of this parameter on the device (e.g. channel number).
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Indicates whether this parameter uses deltas (i.e. send <see cref="DeviceControlMessage{TMessageType,TValueType}"/>s with
        /// <see cref="DeviceControlMessageType"/> == <see cref="DeviceControlMessageType.Delta"/> to alter it).
        /// </summary>
        public bool UsesDeltas { get; }

        /// <inheritdoc />
        public bool Equals(DeviceParameterId other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (GetType() != other.GetType()) return false;
            // Equality uses only the runtime type, ParameterType and Index. UsesDeltas and
            // subclass fields such as BitFieldMask or ArgumentIndex are ignored, so IDs that
            // differ only in those are equal dictionary keys.
            return ParameterType == other.ParameterType && Index == other.Index;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            var other = obj as DeviceParameterId;
            // "as" accepts any subclass here, but the typed Equals then rejects a different
            // runtime type.
            return other != null && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // For example, type value 2 and index 5 give (2 * 397) ^ 5 = 794 ^ 5 = 799.
                // unchecked lets large products wrap instead of throwing.
                return ((int) ParameterType * 397) ^ Index;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return ParameterType + " " + Index;
        }
    }
}
