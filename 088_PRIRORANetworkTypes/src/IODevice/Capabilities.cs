namespace PRIRORA.NetworkTypes.IODevice {
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Capabilities of an entity that implements <see cref="IDevice"/>
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class Capabilities {
        /// <summary>
        /// Readonly fields are still written by the serializers, which bypass the constructor.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_isReadOnly;

        [DataMember]
        [ProtoMember(2)]
        private int m_numInputs;

        [DataMember]
        [ProtoMember(3)]
        private int m_numOutputs;

        /// <summary>
        /// C-tor.
        /// </summary>
        /// <param name="isReadOnly">Indicates that a device has read-only I/O configuration</param>
        /// <param name="numInputs">Number of paired inputs to the device</param>
        /// <param name="numOutputs">Number of paired outputs to the device</param>
        public Capabilities(bool isReadOnly, int numInputs, int numOutputs) {
            m_isReadOnly = isReadOnly;
            m_numInputs = numInputs;
            m_numOutputs = numOutputs;
        }

        /// <summary>
        /// Parameterless constructor for protobuf-net; leaves everything false or zero.
        /// </summary>
        public Capabilities() {
            // protobuf-net
        }

        /// <summary>
        /// Gets a value indicating whether this I/O device has read-only access.
        /// </summary>
        public bool IsReadOnly {
            get { return m_isReadOnly; }
        }

        /// <summary>
        /// Gets the number of channel PAIRS of input to this device.
        /// </summary>
        public int NumInputs {
            // Counts pairs, not single channels: a value of 8 means 16 channels.
            get { return m_numInputs; }
        }

        /// <summary>
        /// Gets the number of channel PAIRS of output from this device.
        /// </summary>
        public int NumOutputs {
            get { return m_numOutputs; }
        }

        public override string ToString() {
            return string.Format("Capabilities[r/o: {0}][inputs: {1}][outputs: {2}]", IsReadOnly, NumInputs,
                NumOutputs);
        }
    }
}
