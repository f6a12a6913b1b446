/*
 * Single-flag command that sets transition bypass, sent as one of the all-cue commands through its
 * base class. The flag is false after the parameterless constructor.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract()]
    [DataContract]
    public class SetTransitionBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember,ProtoMember(01)] private Boolean m_transitionBypass;

        public SetTransitionBypassValueEventArgs ( Boolean transitionBypass )
        {
            m_transitionBypass = transitionBypass;
        }

        public SetTransitionBypassValueEventArgs () { }

        public Boolean TransitionBypass
        {
            get { return m_transitionBypass; }
        }
    }
}
