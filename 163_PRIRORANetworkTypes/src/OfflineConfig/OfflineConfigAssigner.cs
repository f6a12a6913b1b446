/*
 * Defines messages for exporting and importing offline configuration. The export and import event
 * values each carry a list of OfflineConfigCmdData, and the browser arguments add the last import
 * list and a file extension for each client data type. Every list starts empty in the
 * parameterless constructors and has a public setter, so a sender fills or replaces it before
 * serialising.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OfflineConfig
{
    [DataContract]
    [ProtoContract]
    public class ExportValueEventArgs : ValueEventArgs
    {
        public ExportValueEventArgs()
        {
            ExportCmdDatas = new List<OfflineConfigCmdData>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<OfflineConfigCmdData> ExportCmdDatas { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class ImportValueEventArgs : ValueEventArgs
    {
        public ImportValueEventArgs()
        {
            ImportCmdDatas = new List<OfflineConfigCmdData>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<OfflineConfigCmdData> ImportCmdDatas { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class OfflineConfigBrowserEventArgs : FileNavigatorAssignerArgs
    {
        public OfflineConfigBrowserEventArgs()
        {
            LastImportData = new List<OfflineConfigCmdData>();
            // Each tuple pairs a ClientDataType with an extension string; a list places no
            // uniqueness on the pairs, so one type can appear more than once.
            ClientTypeFileExtensions = new List<Tuple<ClientDataType, string>>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<OfflineConfigCmdData> LastImportData { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public List<Tuple<ClientDataType, string>> ClientTypeFileExtensions { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class OfflineConfigCmdData
    {
        public OfflineConfigCmdData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public ClientDataType DataType { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string FilePath { get; set; }

        /// <summary>
        /// Joins the data type name and the path with one space: a FilePath of conf.xml gives the
        /// type name, a space, then conf.xml. A null path leaves the name followed by a trailing
        /// space.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}", DataType, FilePath);
        }
    }
}
