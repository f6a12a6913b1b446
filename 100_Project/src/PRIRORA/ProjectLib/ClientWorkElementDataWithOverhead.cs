/*
 * Holds the payload that saves a client's header-prefixed item bytes, plus the item-name list and
 * item status messages of the controller project format. SaveableBinaryItemData reads ItemName and
 * ItemFileName from the ClientDataHeader as soon as it is constructed. It then writes the bytes to
 * root/ClientTagName/ItemFileName.dat and supports only saving. ProjectItemsNameData carries a
 * list of item names, and ProjectItemStatusData carries one item's type and modification status
 * for one client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class SaveableBinaryItemData : BinaryProjectItemData, IPerformsFileSystemOperations
    {
        /// <summary>
        /// Throws InvalidDataException here if data lacks the header signature, because both names
        /// are read from the header straight away.
        /// </summary>
        public SaveableBinaryItemData(string clientName, byte[] data)
        {
            this.Data = data;

            this.ClientTagName = clientName;
            this.ItemName = ClientDataHeader.GetItemName(this.Data);
            this.ItemFileName = ClientDataHeader.GetItemFileName(this.Data);
        }

        /// <summary>
        /// Parameterless constructor used only by serializers.
        /// </summary>
        private SaveableBinaryItemData() { }

        void IPerformsFileSystemOperations.SaveToFileSystem(string path)
        {
            // Empty data can reach this point only through deserialization, because the
            // constructor's header reads fail on arrays shorter than 4 bytes.
            if (Data.Length == 0)
                throw new System.InvalidOperationException("Invalid save data for file " + ItemFileName);

            if (string.IsNullOrWhiteSpace(ClientTagName))
                throw new System.InvalidOperationException("Invalid save directory name for file " + ItemFileName);

            // GetFullPath runs before CreateDirectory, so a path outside the root throws before
            // any directory is created.
            string filePath = GetFullPath(path);
            string subDir = System.IO.Path.Combine(path, ClientTagName);

            Directory.CreateDirectory(subDir);

            // FileMode.Create replaces any existing file, and FileShare.None keeps other openers
            // out until the write finishes.
            using (var syncFile = new FileStream(filePath, FileMode.Create, 
                                                 FileAccess.ReadWrite, FileShare.None, bufferSize:(1024*64), options:FileOptions.None))
            {
                syncFile.Write(Data, 0, Data.Length);
            }
        }

        /// <summary>
        /// Save-only type: loading always throws NotSupportedException.
        /// </summary>
        public void LoadFromFileSystem(string path)
        {
            throw new NotSupportedException();
        }

        string IPerformsFileSystemOperations.ItemDetails()
        {
            return ClientTagName + ":" + ItemFileName;
        }

        public override string ToString()
        {
            return ((IPerformsFileSystemOperations)this).ItemDetails() + ":bytes=" + ((Data == null) ? "NULL" : Data.Length.ToString());
        }
    }

    #region Controller project format (not shared for archiving with server)
    [DataContract]
    [ProtoContract]
    public class ProjectItemsNameData : WorkElementData
    {
        private List<string> _ProjectItemNames;

        public ProjectItemsNameData()
        {
        }

        [DataMemberAttribute]
        [ProtoMember(1)]
        public List<string> ProjectItemNames
        {
            get
            {
                return this._ProjectItemNames;
            }
            set
            {
                this._ProjectItemNames = value;
            }
        }

        public override string ToString()
        {
            // A null list prints as the word null, and an empty list prints as an empty string.
            if (ProjectItemNames == null)
            {
                return "null";
            }
            return string.Join(",", ProjectItemNames);
        }
    } // end of class ProjectItemsNameData

    /// <summary>
    /// Status of one item for one client; after construction only ClientName can be changed, and
    /// the private constructor exists for deserialization.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ProjectItemStatusData : WorkElementData
    {
        public ProjectItemStatusData(string clientName, string itemName, ProjectItemType type, ModificationStatus status)
        {
            this.ClientName = clientName;
            this.ItemName = itemName;
            this.ModStatus = status;
            this.ItemType = type;
        }

        private ProjectItemStatusData() { }

        [ProtoMember(1)]
        [DataMember]
        public string ClientName {get; set; }

        [ProtoMember(2)]
        [DataMember]
        public string ItemName { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public ProjectItemType ItemType { get; private set; }

        [ProtoMember(4)]
        [DataMember]
        public ModificationStatus ModStatus { get; private set; }

        public override string ToString()
        {
            return ClientName + " : " + ItemName + " => " + ModStatus.ToString();
        }
    } // end of class ProjectItemStatusData : WorkElementData
    #endregion
}
