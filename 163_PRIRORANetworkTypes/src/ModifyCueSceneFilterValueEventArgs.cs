using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This class is a composite class of SetSceneFilterValueEventArgs but identified 
    /// with a particular cue id. This class is mainly to support remote control requests
    /// from Elite Pro call commands.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ModifyCueSceneFilterValueEventArgs:
        CueCmdValueEventArgs
    {
        /// <summary>
        /// Wraps a whole scene filter message under tag 1, so the cue id and the filter values
        /// arrive together.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private SetSceneFilterValueEventArgs m_setSceneFilterValueEventArgs;
        public SetSceneFilterValueEventArgs SetSceneFilterValueEventArgs
        {
            get { return m_setSceneFilterValueEventArgs; }
        }

        /// <summary>
        /// The unique id selects the cue, and the nested message is kept by reference.
        /// </summary>
        public ModifyCueSceneFilterValueEventArgs(
            int uniqueId,
            SetSceneFilterValueEventArgs setSceneFilterValueEventArgs)
            : base(uniqueId)
        {
            m_setSceneFilterValueEventArgs = setSceneFilterValueEventArgs;
        } // ModifyCueSceneFilterValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization, which leaves the nested message null.
        /// </summary>
        public ModifyCueSceneFilterValueEventArgs()
        {
        } // ModifyCueSceneFilterValueEventArgs=>
    } // ModifyCueSceneFilterValueEventArgs=>
} // NetworkTypes namespace=>
