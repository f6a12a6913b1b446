/*
 * Carries a command for one output action of one cue: the base class keeps the cue id, and this
 * class adds the action's index and its command data. Both values are set only by the constructor
 * and read back through getter-only properties.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.OutputActionLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class OutputActionCmdEventArgs: CueCmdValueEventArgs
    {
        /// <summary>
        /// Tags 1 and 2 fix the protobuf wire layout, so renumbering them breaks decoding between
        /// peers built with different tags.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private OutputActionCmdData m_data;
        [ProtoMember(2)]
        [DataMember]
        private int m_outputActionIndex;
        public OutputActionCmdData Data
        {
            get { return m_data;}
        }

        public int OutputActionIndex
        {
            get { return m_outputActionIndex; }
        }

        public OutputActionCmdEventArgs(
            int cueId, 
            int outputActionIndex,
            OutputActionCmdData data)
            : base(cueId)
        {
            m_outputActionIndex = outputActionIndex;
            m_data = data;
        } // OutputActionCmdEventArgs=>

        // CTor required for serialization
        public OutputActionCmdEventArgs():
            base()
        {
        } // OutputActionCmdEventArgs=>
    } // OutputActionCmdEventArgs>
} // PRIRORA.NetworkTypes=>
