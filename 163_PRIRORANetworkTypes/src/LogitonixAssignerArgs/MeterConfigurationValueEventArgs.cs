/*
 * Carries a meter data type code and a count of enabled values as a serializable event argument.
 * Both are plain integers with no range checks, and ToString formats them for logging.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [DataContract, ProtoContract]
    public class MeterConfigurationValueEventArgs : ValueEventArgs
    {
        public MeterConfigurationValueEventArgs()
        {
        }

        public MeterConfigurationValueEventArgs(int meterDataType, int numEnabledValues)
        {
            MeterDataType = meterDataType;
            NumEnabledValues = numEnabledValues;
        }

        /// <summary>
        /// Protobuf tags 1 and 2 identify these fields on the wire, so they must stay fixed.
        /// </summary>
        [DataMember, ProtoMember(1)]
        public int MeterDataType { get; set; }

        [DataMember, ProtoMember(2)]
        public int NumEnabledValues { get; set; }

        public override string ToString()
        {
            return $"Meter Data Config [MeterDataType {MeterDataType}], [NumEnabledValues {NumEnabledValues}]";
        }
    }
}
