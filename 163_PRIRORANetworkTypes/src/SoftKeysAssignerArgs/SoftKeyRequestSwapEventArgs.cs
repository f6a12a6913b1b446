/*
 * Carries a request to put a new function on one soft key, chosen by group and index, as event
 * data that both WCF data-contract and protobuf-net serialization can send.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class SoftKeyRequestSwapEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The ProtoMember numbers fix the protobuf wire tags, so renumbering them breaks exchange
        /// with peers that use the current layout.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public SoftKeyGroupId Group { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int Index { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public SoftKeyFunctionMenuItem NewFunction { get; set; }

        public SoftKeyRequestSwapEventArgs(SoftKeyGroupId group, int index, SoftKeyFunctionMenuItem newFunction)
            : base()
        {
            this.Group = group;
            this.Index = index;
            this.NewFunction = newFunction;
        }

        public SoftKeyRequestSwapEventArgs()
            : base()
        {
        }
    }
}
