using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Select cue command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SelectCueValueEventArgs : 
        CueCmdValueEventArgs
    {
        /// <summary>
        /// The cue to select is identified by its unique id, which the base class holds.
        /// </summary>
        public SelectCueValueEventArgs(int uniqueId)
            : base(uniqueId)
        {
        } // SelectCueValueEventArgs%gt;

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SelectCueValueEventArgs()
        {
        } // SelectCueValueEventArgs=>
    } // SelectCueValueEventArgs=>
} // NetworkTypes namespace.lt;
