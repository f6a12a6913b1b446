/*
 * Carries a command for one input action of one cue: the cue id goes to the base class, while this
 * class adds the action's index and its command data. Both values are set only by the constructor
 * and read back through getter-only properties.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.InputActionLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class InputActionCmdEventArgs: CueCmdValueEventArgs
    {
        /// <summary>
        /// Tags 1 and 2 fix the protobuf wire layout, so renumbering them breaks decoding between
        /// peers built with different tags.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private InputActionCmdData m_data;
        [DataMember]
        [ProtoMember(2)]
        private int m_inputActionIndex;
        public InputActionCmdData Data
        {
            get { return m_data;}
        }
        public int InputActionIndex
        {
            get { return m_inputActionIndex; }
        }
                
        public InputActionCmdEventArgs(
            int cueId, 
            int inputActionIndex,
            InputActionCmdData data)
            : base(cueId)
        {
            m_inputActionIndex = inputActionIndex;
            m_data = data;
        } // InputActionCmdEventArgs=>/>
        
        // CTor required for serialization
        public InputActionCmdEventArgs():
            base()
        {
        } // InputActionCmdEventArgs=>
    } // InputActionCmdEventArgs>
} // PRIRORA.NetworkTypes=>
