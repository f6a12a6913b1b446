using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the delete cue command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DeleteCueValueEventArgs:
        CueCmdValueEventArgs
    {
        /// <summary>
        /// The cue to delete is identified by its unique id, which the base class holds.
        /// </summary>
        public DeleteCueValueEventArgs(int uniqueId)
            : base(uniqueId)
        {
        } // DeleteCueValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public DeleteCueValueEventArgs()
        {
        } // DeleteCueValueEventArgs=>
    } // DeleteCueValueEventArgs>
} // NetworkTypes namespace.s>
