using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Class for setting the cues lock mode
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SetLockModeValueEventArgs:
        AllCueCmdValueEventArgs
    {
        /// <summary>
        /// Applies one lock mode to all cues.
        /// </summary>
        public SetLockModeValueEventArgs(
            CueLockMode lockMode)
        {
            LockMode = lockMode;
        } // SetLockModeValueEventArgs=>

        public SetLockModeValueEventArgs()
        {
        } // SetLockModeValueEventArgs=>

        /// <summary>
        /// The serializers write through the private setter, which is why it must stay settable.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public CueLockMode LockMode { get; private set; }
    } // SetLockModeValueEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
