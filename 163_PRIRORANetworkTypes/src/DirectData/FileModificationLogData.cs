/*
 * Log entry for a change to a file or directory at a path and time; ToString prints, for example,
 * "Dir : path: (time)".
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class FileModificationLogData : WorkElementData
    {
        [DataMember]
        public string FsPath { get; set; }

        [DataMember]
        public bool IsDir { get; set; }

        [DataMember]
        public DateTime ModificationTime { get; set; }

        public override string ToString()
        {
            return (IsDir?"Dir":"File")  + " : " + FsPath+": ("+ModificationTime.ToLongTimeString()+")";
        }
    }
}
