using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetSceneIdBypassValueEventArgs
    /// Class for setting the SceneId Bypass value
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SetSceneIdBypassValueEventArgs :
        AllCueCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_sceneIdBypass;
        /// <summary>
        /// Applies one scene id bypass flag to every cue.
        /// </summary>
        public SetSceneIdBypassValueEventArgs(
            bool sceneIdBypass)
        {
            m_sceneIdBypass = sceneIdBypass;
        } // SetSceneIdBypassValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetSceneIdBypassValueEventArgs()
        {
        } // SetSceneIdBypassValueEventArgs=>

        public bool SceneIdBypass
        {
            get { return m_sceneIdBypass; }
        }
    } // SetSceneIdBypassValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
