using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// An identifier for an OSC param where the arguments are a bitfield.
    /// </summary>
    public class BitfieldDeviceParameterId : DeviceParameterId
    {
        /// <summary>
        /// Constructs a new BitfieldDeviceParameterId.
        /// </summary>
        public BitfieldDeviceParameterId(int bitFieldMask, int index) : base(ParameterType.Bitfield, index)
        {
            // The mask is ANDed with the single int argument when receiving, and with the last
            // sent value before it is combined into the link's bitfield when sending.
            BitFieldMask = bitFieldMask;
        }

        /// <summary>
        /// The bitfield mask for this param. This is a bitwise AND against the final, entire bitfield.
        /// </summary>
        public int BitFieldMask { get; }
    }
}
