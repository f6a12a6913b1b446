/*
 * Declares the abstract root of all work-element payloads plus two small ones. WorkElementData
 * lists its serializable subclasses twice: as KnownType entries for DataContract serialization and
 * as ProtoInclude tags 200 and 204 to 207 for protobuf-net. Together with tags 201 to 203 on the
 * subclasses, these tags form one protobuf inheritance tree. WorkElementStringData wraps a single
 * string, and ZipOperationLogData records one zip or unzip step.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A subclass sent in place of WorkElementData must appear in this list for DataContract
    /// serialization to accept it.
    /// </summary>
    [KnownType(typeof(LegacyProjectItemData))]
    [KnownType(typeof(SaveableBinaryItemData))]
    [KnownType(typeof(ProjectItemsNameData))]
    [KnownType(typeof(WorkElementStringData))]
    [KnownType(typeof(LoadableBinaryItemData))]
    [KnownType(typeof(BinaryProjectItemData))]
    [KnownType(typeof(ProjectItemFileData))]
    [KnownType(typeof(ProjectItemStatusData))]
    [DataContract]
    [ProtoContract]
    [ProtoInclude(200, typeof(WorkElementStringData))]
    [ProtoInclude(204, typeof(LegacyProjectItemData))]
    [ProtoInclude(205, typeof(ProjectItemsNameData))]
    [ProtoInclude(206, typeof(ProjectItemStatusData))]
    [ProtoInclude(207, typeof(ProjectItemFileData))]
    public abstract class WorkElementData
    {
        protected WorkElementData()
        {
        }
    } // end of abstract class WorkElementData

    /// <summary>
    /// This class is for data transfer that consists of just strings.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class WorkElementStringData : WorkElementData
    {
        private string _StringData;

        public WorkElementStringData()
        {
        }

        [ProtoMember(1)]
        [DataMemberAttribute]
        public string StringData
        {
            get
            {
                return this._StringData;
            }
            set
            {
                this._StringData = value;
            }
        }

        /// <summary>
        /// Returns null when StringData was never set.
        /// </summary>
        public override string ToString()
        {
            return StringData;
        }
    } // end of class WorkElementStringData : WorkElementData

    /// <summary>
    /// Log record of one zip or unzip step, with DataContract attributes only and no protobuf
    /// attributes.
    /// </summary>
    [DataContract]
    public class ZipOperationLogData : WorkElementData
    {
        private string _ZipFilePath;
        private string _ZipDirPath;
        private System.DateTime _ModificationTime;
        private bool _Decompress;

        public ZipOperationLogData()
        {
        }

        [DataMemberAttribute]
        public string ZipFilePath
        {
            get
            {
                return this._ZipFilePath;
            }
            set
            {
                this._ZipFilePath = value;
            }
        }

        [DataMemberAttribute]
        public string ZipDirPath
        {
            get
            {
                return this._ZipDirPath;
            }
            set
            {
                this._ZipDirPath = value;
            }
        }

        [DataMemberAttribute]
        public System.DateTime ModificationTime
        {
            get
            {
                return this._ModificationTime;
            }
            set
            {
                this._ModificationTime = value;
            }
        }

        [DataMemberAttribute]
        public bool Decompress
        {
            get
            {
                return this._Decompress;
            }
            set
            {
                this._Decompress = value;
            }
        }

        /// <summary>
        /// Decompress picks the arrow's direction, file to directory for unzip and directory to
        /// file for zip; only the time of day is printed.
        /// </summary>
        public override string ToString()
        {
            if (this.Decompress)
                return "UnZip: file:" + this.ZipFilePath + " > dir:" + this.ZipDirPath + " Time:" + this.ModificationTime.ToLongTimeString();
            else
                return "Zip: dir:" + this.ZipDirPath + " > file:" + this.ZipFilePath + " Time:" + this.ModificationTime.ToLongTimeString();
        }
    }
} // end of namespace PRIRORA.ProjectLib
