/*
 * Message naming a request by folder path, file name and Guid, with one shared empty instance and
 * a readable string form.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Project.Remote
{
    [DataContract]
    [ProtoContract]
    public class PathAndGuidValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Arguments come in the order path, file name, Guid, while the protobuf tags number path
        /// 1, Guid 2 and file name 3.
        /// </summary>
        public PathAndGuidValueEventArgs(string requestPath, string requestFileName, Guid requestGuid)
        {
            RequestPath = requestPath;
            RequestFileName = requestFileName;
            RequestGuid = requestGuid;
        }

        //For protoBuf
        public PathAndGuidValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string RequestPath { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public Guid RequestGuid { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string RequestFileName { get; private set; }

        public override string ToString()
        {
            // Only the path is quoted, so path proj, file a.prj and Guid g print as "proj" a.prj
            // g, which keeps a path containing spaces readable.
            return string.Format("\"{0}\" {1} {2}", RequestPath, RequestFileName, RequestGuid);
        }

        /// <summary>
        /// A single shared instance built from empty strings and Guid.Empty; its private setters
        /// keep outside code from changing it.
        /// </summary>
        public static readonly PathAndGuidValueEventArgs EmptyValue = new PathAndGuidValueEventArgs("", "", Guid.Empty);
    }
}
