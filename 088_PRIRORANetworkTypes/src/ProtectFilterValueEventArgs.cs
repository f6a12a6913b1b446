/*
 * Carries a scene filter snapshot together with per-regularity protect flags, keyed by regularity
 * and then by an integer, in a form that both protobuf-net and DataContract serialisation can
 * transport.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ProtectFilterValueEventArgs : ValueEventArgs
    {
        #region Private Fields

        [DataMember]
        [ProtoMember(1)]
        private SceneFilterValueEventArgs m_sceneFilterValueEventArgs;

        [DataMember]
        [ProtoMember(2)]
        private Dictionary<AssignerRegularity, Dictionary<int, bool>> m_protectEnabledStates;

        #endregion

        /// <summary>
        /// False because both properties hand out the stored objects, which can be changed, without
        /// copying them.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        #region Public Constructors

        public ProtectFilterValueEventArgs(SceneFilterValueEventArgs sceneFilterValueEventArgs,
                                           Dictionary<AssignerRegularity, Dictionary<int, bool>> protectEnabledStates)
        {
            m_sceneFilterValueEventArgs = sceneFilterValueEventArgs;
            m_protectEnabledStates = protectEnabledStates;
        }

        /// <summary>
        /// Parameterless constructor for serialisers. It supplies an empty protect map, while the
        /// scene filter stays null.
        /// </summary>
        private ProtectFilterValueEventArgs()
        {
            m_protectEnabledStates = new Dictionary<AssignerRegularity, Dictionary<int, bool>>();
        }

        #endregion

        #region Public Properties

        public SceneFilterValueEventArgs SceneFilterValueEventArgs => m_sceneFilterValueEventArgs;

        public Dictionary<AssignerRegularity, Dictionary<int, bool>> ProtectEnabledStates => m_protectEnabledStates;

        #endregion
    }
}
