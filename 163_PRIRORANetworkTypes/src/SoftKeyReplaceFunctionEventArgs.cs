/*
 * Data-contract event args carrying a slot index, a SoftKeyFunctionMenuItem and a reapply flag.
 * All three are set by the constructor, serialised as data members, and remain settable
 * afterwards.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public class SoftKeyReplaceFunctionEventArgs : ValueEventArgs
    {
        public SoftKeyReplaceFunctionEventArgs(int index, SoftKeyFunctionMenuItem item, bool reapply) : base()
        {
            Index = index;
            Item = item;
            ReapplyFunctions = reapply;
        }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public SoftKeyFunctionMenuItem Item { get; set; }

        [DataMember]
        public bool ReapplyFunctions { get; set; }
    }
}
