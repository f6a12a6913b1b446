/*
 * Event argument that carries a meter configuration as two integers: a meter data type and a count
 * of enabled values. It can be serialized by the DataContract serializer and protobuf-net.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class MeterConfigurationValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public int MeterDataType { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int NumEnabledValues { get; set; }

        /// <summary>
        /// Parameterless constructor for serializers; both values start at zero.
        /// </summary>
        public MeterConfigurationValueEventArgs()
        {
        }

        public MeterConfigurationValueEventArgs(int meterDataType, int numEnabledValues)
        {
            this.MeterDataType = meterDataType;
            this.NumEnabledValues = numEnabledValues;
        }

        public override string ToString()
        {
            return $"Meter Data Config [MeterDataType {MeterDataType}], [NumEnabledValues {NumEnabledValues}]";
        }
    }
}
