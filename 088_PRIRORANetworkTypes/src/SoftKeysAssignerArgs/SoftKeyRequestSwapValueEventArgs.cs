/*
 * Request to put NewFunction on the soft key at Index within Group, carried under protobuf tags 1
 * to 3.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
    [DataContract, ProtoContract]
    public class SoftKeyRequestSwapValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public SoftKeyGroupId Group { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int Index { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public SoftKeyFunctionMenuItem NewFunction { get; private set; }

        /// <summary>
        /// Values are stored unchecked; private setters mean no outside code changes them after
        /// construction, while the public parameterless constructor leaves them at their defaults.
        /// </summary>
        public SoftKeyRequestSwapValueEventArgs(SoftKeyGroupId group, int index, SoftKeyFunctionMenuItem newFunction)
        {
            Group = group;
            Index = index;
            NewFunction = newFunction;
        }

        //For protoBuf
        public SoftKeyRequestSwapValueEventArgs()
        {
        }
    }
}
