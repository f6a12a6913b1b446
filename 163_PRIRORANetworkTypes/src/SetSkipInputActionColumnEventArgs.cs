using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Directs the cue to apply cue skip at the selected input action column index.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetSkipInputActionColumnEventArgs :
        SetSkipActionColumnEventArgs
    {
        /// <summary>
        /// Here the column index is taken as an index into the input actions.
        /// </summary>
        public SetSkipInputActionColumnEventArgs(
            int inputActionIndex,
            bool skip)
            : base(inputActionIndex, skip)
        {
        } // SetSkipInputActionColumnEventArgs=>

        public SetSkipInputActionColumnEventArgs() 
        {
        } // SetSkipInputActionColumnEventArgs=>
    } // SetSkipInputActionColumnEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
