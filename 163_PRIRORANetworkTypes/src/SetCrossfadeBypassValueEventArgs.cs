using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// SetCrossfadeBypassValueEventArgs
    /// Class for setting the crossfade bypass value
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCrossfadeBypassValueEventArgs :
        AllCueCmdValueEventArgs
    {
        /// <summary>
        /// This flag applies to all cues, so the message carries no cue id. It defaults to false
        /// after deserialization if the field is absent.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool m_crossfadeBypass;
        /// <summary>
        /// Applies one crossfade bypass flag to every cue.
        /// </summary>
        public SetCrossfadeBypassValueEventArgs(
            bool crossfadeBypass)
        {
            m_crossfadeBypass = crossfadeBypass;
        } // SetCrossfadeBypassValueEventArgs=>

        /// <summary>
        /// Required CTor for deserialization
        /// </summary>
        public SetCrossfadeBypassValueEventArgs()
        {
        } // SetCrossfadeBypassValueEventArgs=>

        public bool CrossfadeBypass
        {
            get { return m_crossfadeBypass; }
        }
    } // SetCrossfadeBypassValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
