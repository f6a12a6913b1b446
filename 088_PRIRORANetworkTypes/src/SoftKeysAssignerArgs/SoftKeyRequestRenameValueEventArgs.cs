/*
 * Request to rename the soft key at Index within Group to NewName, sent by protobuf under tags 1
 * to 3.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
    [DataContract, ProtoContract]
    public class SoftKeyRequestRenameValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public SoftKeyGroupId Group { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int Index { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string NewName { get; set; }

        /// <summary>
        /// All three values are stored as given, and the public setters let them be changed later.
        /// </summary>
        public SoftKeyRequestRenameValueEventArgs(SoftKeyGroupId group, int index, string newName)
        {
            Group = group;
            Index = index;
            NewName = newName;
        }

        //For protoBuf
        public SoftKeyRequestRenameValueEventArgs()
        {
        }
    }
}
