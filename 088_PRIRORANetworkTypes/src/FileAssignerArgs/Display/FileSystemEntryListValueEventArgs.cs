/*
 * Payload carrying a list of file system entries as protobuf tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display
{
    [DataContract]
    [ProtoContract]
    public class FileSystemEntryListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable { get => false; }

        public FileSystemEntryListValueEventArgs(List<FileSystemEntry> entries)
        {
            // Keeps the caller's list instance, not a copy, so later changes to it show through;
            // null is stored as is.
            Entries = entries;
        }

        public FileSystemEntryListValueEventArgs()
        {
            // Starts empty so a decoded message with no entries yields an empty list rather than
            // null.
            Entries = new List<FileSystemEntry>();
        }

        [ProtoMember(1)]
        [DataMember]
        public List<FileSystemEntry> Entries { get; private set; }
    }
}
