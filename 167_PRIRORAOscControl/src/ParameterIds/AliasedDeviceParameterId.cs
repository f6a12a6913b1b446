/*
 * A DeviceParameterId carrying an extra argument index. Equality and hashing are inherited, so
 * ArgumentIndex plays no part in either.
 */
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.ParameterIds
{
    public class AliasedDeviceParameterId : DeviceParameterId
    {
        /// <summary>
        /// Constructs an AliasedDeviceParameterId.
        /// </summary>
        public AliasedDeviceParameterId(ParameterType type, int index, int argumentIndex) : base(type, index)
        {
            ArgumentIndex = argumentIndex;
        }

        public int ArgumentIndex { get; }
    }
}
