using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Directs the cue to apply cue skip at the selected column index.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetSkipOutputActionColumnEventArgs : 
        SetSkipActionColumnEventArgs
    {
        /// <summary>
        /// Here the column index is taken as an index into the output actions.
        /// </summary>
        public SetSkipOutputActionColumnEventArgs(
            int outputActionIndex,
            bool skip)
            : base(outputActionIndex, skip)
        {
        } // SetSkipOutputActionColumnEventArgs=>

        public SetSkipOutputActionColumnEventArgs()
        {
        } // SetSkipOutputActionColumnEventArgs=>
    } // SetSkipOutputActionColumnEventArgs=>
} // PRIRORA.NetworkTypes%gt;
