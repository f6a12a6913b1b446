/*
 * A project item file reference plus the file-system modification time, serialized as a work
 * element.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class ProjectItemStatusData : ProjectItemFsData
    {
        [DataMember]
        public DateTime FsDataModificationTime { get; set; }
    }
}
