using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Carries several file entries in one message; the list passed in is stored as given, not
    /// copied.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FilePathInfoListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// A collection of File path's to add to the Job XRef.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private List<FilePathInfoValueEventArgs> m_fileInfoList;

        /// <summary>
        /// The caller's list is kept by reference, so later changes to it show through
        /// FileInfoList; null is stored as is.
        /// </summary>
        public FilePathInfoListValueEventArgs(List<FilePathInfoValueEventArgs> infoList)
        {
            this.m_fileInfoList = infoList;
        }

        /// <summary>
        /// Parameterless constructor for serialisation; starts with an empty list so FileInfoList
        /// is never null here.
        /// </summary>
        public FilePathInfoListValueEventArgs()
        {
            this.m_fileInfoList = new List<FilePathInfoValueEventArgs>();
        }

        public IReadOnlyList<FilePathInfoValueEventArgs> FileInfoList { get { return m_fileInfoList; } }
    }

    /// <summary>
    /// One file path with its last modified time.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FilePathInfoValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The File path to add to the Job XRef.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private string m_filePath;

        /// <summary>
        /// The last modified time of the File added to the Job XRef.
        /// </summary>
        [ProtoMember(2)]
        [DataMember]
        private DateTime m_lastModifiedTime;

        public FilePathInfoValueEventArgs(string filePath, DateTime modifiedTime)
        {
            this.m_filePath = filePath;
            this.m_lastModifiedTime = modifiedTime;
        }

        /// <summary>
        /// Parameterless constructor for serialisation; leaves the path null and the time at
        /// DateTime.MinValue.
        /// </summary>
        public FilePathInfoValueEventArgs()
            : base()
        { }

        public string FilePath { get { return m_filePath; } }
        public DateTime LastModifiedTime { get { return m_lastModifiedTime; } }
    }
}
