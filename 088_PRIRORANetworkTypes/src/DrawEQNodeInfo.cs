using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Details of a DrawEQ node (band), with serialization code
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DrawEQNodeInfo
    {
        /// <summary>
        /// The gain of this node/band: unused for VariableQ graphs
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public double Gain { get; set; }
        
        /// <summary>
        /// Whether this node is not yet validated by the DSP.
        /// </summary>
        [DataMember]
        [ProtoMember(2, IsRequired = true)]
        public bool Pending { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DrawEQNodeInfo(double gain, bool pending)
        {
            Gain = gain;
            // The parameterless form starts at gain 0 and pending true, so a node deserialised
            // without field 2 counts as unconfirmed.
            Pending = pending;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DrawEQNodeInfo()
            : this(0, true)
        { }

        public bool Equals(DrawEQNodeInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }

            // double.Equals treats NaN as equal to NaN, unlike ==.
            return Gain.Equals(other.Gain) && Pending.Equals(other.Pending);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DrawEQNodeInfo);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so this is (gainHash * 397) ^ pendingHash.
            return Gain.GetHashCode() * 397 ^ Pending.GetHashCode();
        }
    }
}
