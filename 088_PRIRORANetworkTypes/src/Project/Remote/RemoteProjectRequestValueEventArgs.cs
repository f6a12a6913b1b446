/*
 * Base message for a remote project operation: operation type, request Guid, file path, file name,
 * directory and remote endpoint text. ProtoInclude tags 100 and 101 let protobuf-net carry the
 * status and notes subclasses through this base type, each subclass numbering its own fields from
 * 1 inside its nested message. Equality compares every field and requires the exact runtime type,
 * while the hash uses only the Guid.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Project.Remote
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(RemoteProjectRequestAndStatusValueEventArgs))]
    [ProtoInclude(101, typeof(RemoteProjectNotesUpdateRequestValueEventArgs))]
    public class RemoteProjectRequestValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// pathToFile becomes FileFullPath, dirPath becomes DirectoryPath and endpointStr becomes
        /// RemoteEndpointStr; none are checked for null.
        /// </summary>
        public RemoteProjectRequestValueEventArgs(RemoteOperationType type, string pathToFile, string fileName, string dirPath, string endpointStr, Guid requestGuid)
        {
            RemoteOperationType = type;
            FileFullPath = pathToFile;
            FileName = fileName;
            DirectoryPath = dirPath;
            RemoteEndpointStr = endpointStr;
            RequestGuid = requestGuid;
        }

        //for protoBuf
        public RemoteProjectRequestValueEventArgs()
        {
            // Sets an explicit None operation and Guid.Empty, which also become the starting
            // values of any subclass built through its own parameterless constructor.
            RemoteOperationType = RemoteOperationType.None;
            RequestGuid = Guid.Empty;
        }

        [DataMember]
        [ProtoMember(1)]
        public RemoteOperationType RemoteOperationType { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public Guid RequestGuid { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string FileFullPath { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public string FileName { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public string DirectoryPath { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public string RemoteEndpointStr { get; private set; }

        public override bool Equals(object obj)
        {
            // The as-cast turns null or an object of an unrelated type into null, which the typed
            // overload answers with false.
            return Equals(obj as RemoteProjectRequestValueEventArgs);
        }

        public bool Equals(RemoteProjectRequestValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Requiring the same runtime type stops a base instance from equalling a subclass
            // instance with matching base fields, keeping Equals symmetric with the subclass
            // overrides.
            if (other.GetType() != GetType())
            {
                return false;
            }
            // Strings compare ordinally, so case matters, and two null strings count as equal.
            return RequestGuid.Equals(other.RequestGuid)
                && RemoteOperationType.Equals(other.RemoteOperationType)
                && string.Equals(FileFullPath, other.FileFullPath, StringComparison.Ordinal)
                && string.Equals(FileName, other.FileName, StringComparison.Ordinal)
                && string.Equals(DirectoryPath, other.DirectoryPath, StringComparison.Ordinal)
                && string.Equals(RemoteEndpointStr, other.RemoteEndpointStr, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Equal objects always share RequestGuid, so hashing on it alone agrees with Equals;
            // requests with one Guid but other differing fields share a hash.
            return RequestGuid.GetHashCode();
        }

        public override string ToString()
        {
            // FileName and DirectoryPath are left out of this text.
            return string.Format("{0} {1} {2} {3}", RemoteOperationType, RequestGuid, FileFullPath, RemoteEndpointStr);
        }
    }
}
