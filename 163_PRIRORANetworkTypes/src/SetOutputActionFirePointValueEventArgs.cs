using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set Output Action fire point command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetOutputActionFirePointValueEventArgs:
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private int m_outputActionIndex;
        [ProtoMember(2)]
        [DataMember]
        private CueOutputActionFirePoint m_firePoint;

        /// <summary>
        /// The action index and fire point are stored as given, without range checks.
        /// </summary>
        public SetOutputActionFirePointValueEventArgs(
            int uniqueId,
            int outputActionIndex,
            CueOutputActionFirePoint firePoint)
            : base(uniqueId)
        {
            m_outputActionIndex = outputActionIndex;
            m_firePoint = firePoint;
        } // SetOutputActionFirePointValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetOutputActionFirePointValueEventArgs()
        {
        } // SetOutputActionFirePointValueEventArgs=>

        public int OutputActionIndex
        {
            get { return m_outputActionIndex; }
        }

        public CueOutputActionFirePoint FirePoint
        {
            get { return m_firePoint; }
        }
    } // SetOutputActionFirePointValueEventArgs%gt;
} // NetworkTypes namespace.lt;
