using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    ///  A PrepareEventArg version of FusionProcessingOrderValueEventArgs for clients.
    ///  It tells the DSP which similar-elements this client can accept.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FusionProcessingOrderPrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// The collection of elements of processing elements this client can display.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private IReadOnlyList<FusionProcessOrderBlock> m_validElements = new List<FusionProcessOrderBlock>();

        /// <summary>
        /// Constructor - Protobuf only.
        /// </summary>
        public FusionProcessingOrderPrepareEventArgs() { }

        /// <inheritdoc />
        public IReadOnlyList<FusionProcessOrderBlock> ValidElements
        {
            // The setter stores the list as given, with no copy.
            get => m_validElements;
            set => m_validElements = value;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            var result = (FusionProcessingOrderPrepareEventArgs) base.Clone();
            // Shallow copy of the list: the clone gets its own list but shares the block objects.
            result.m_validElements = new List<FusionProcessOrderBlock>(m_validElements);
            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            foreach (var element in m_validElements)
            {
                result.Append(" ").Append(element);
            }
            return result.ToString();
        }
    }
}
