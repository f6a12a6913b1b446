/*
 * Describes one OSC parameter of a device: label, address, value range, kind, data type, LED
 * colour and an Id, serialised through DataContract and protobuf-net with private setters.
 */
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OSC
{
    [DataContract]
    [ProtoContract]
    public class OscDeviceParameterData
    {
        /// <summary>
        /// -1 marks a parameter that has no Id yet; it is the constructor's default for id.
        /// </summary>
        private const int DefaultId = -1;

        /// <summary>
        /// min and max default to 0, so a parameter built without a range has Min equal to Max.
        /// </summary>
        public OscDeviceParameterData(string label, string address, ParameterType parameterType, OscDataType dataType,
            LedColourType colour, float min = 0f, float max = 0f, int id = DefaultId)
        {
            Label = label;
            Address = address;
            Min = min;
            Max = max;
            ParameterType = parameterType;
            DataType = dataType;
            Colour = colour;
            Id = id;
        }

        public OscDeviceParameterData()
        {
        }

        /// <summary>
        /// A single shared instance. Unlike the constructor defaults, it sets Min and Max to
        /// float.MinValue, which sets it apart from a parameter with a 0 to 0 range.
        /// </summary>
        public static OscDeviceParameterData Default { get; } =
            new OscDeviceParameterData(string.Empty, string.Empty, ParameterType.None,
                OscDataType.FloatData, LedColourType.None, float.MinValue, float.MinValue, DefaultId);

        [DataMember]
        [ProtoMember(1)]
        public string Label { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string Address { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public float Min { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public float Max { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public int Id { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public ParameterType ParameterType { get; private set; }

        [DataMember]
        [ProtoMember(7)]
        public OscDataType DataType { get; private set; }

        [DataMember]
        [ProtoMember(8)]
        public LedColourType Colour { get; private set; }
    }
}
