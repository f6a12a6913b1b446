/*
 * Event value that asks for a new function to be put on one soft key, identified by its group and
 * an index.
 */
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class SoftKeyRequestSwapValueEventArgs : ValueEventArgs
    {
        public SoftKeyRequestSwapValueEventArgs(SoftKeyGroupId group, int index, SoftKeyFunctionMenuItem newFunction)
        {
            Group = group;
            Index = index;
            NewFunction = newFunction;
        }

        /// <summary>
        /// Parameterless constructor for serializers; Index stays 0, and Group and NewFunction keep
        /// their defaults until members are read.
        /// </summary>
        public SoftKeyRequestSwapValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public SoftKeyGroupId Group { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int Index { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public SoftKeyFunctionMenuItem NewFunction { get; set; }
    }
}
