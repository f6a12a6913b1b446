using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Fire cue command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class FireCueValueEventArgs :
        CueCmdValueEventArgs
    {
        /// <summary>
        /// The cue to fire is identified by its unique id, which the base class holds.
        /// </summary>
        public FireCueValueEventArgs(int uniqueId)
            : base(uniqueId)
        {
        } // FireCueValueEventArgs>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public FireCueValueEventArgs()
        {
        }
    } // FireCueValueEventArgs=>
} // NetworkTypes namespace>
