using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains the paths file location and paths to be exported
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ConfigExportValueEventArgs : ValueEventArgs
    {
        /// <inheritdoc />
        public override bool CanBeConsideredImmutable { get { return false; } }

        /// <summary>
        /// Sent as its numeric value, so reordering or inserting members changes what a received
        /// message means.
        /// </summary>
        public enum ExportFormatType
        {
            Csv, Html
        }

        /// <summary>
        /// The format the export will take (CSV or HTML)
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public ExportFormatType FormatType { get; private set; }

        /// <summary>
        /// The path of the paths file being operated on.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public string FilePath { get; private set; }

        /// <summary>
        /// The paths to be exported. Not populated with additional metadata (e.g. necessary routes).
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public List<PathExportData> ExportData { get; private set; }

        /// <summary>
        /// The list is stored as given, without copying.
        /// </summary>
        public ConfigExportValueEventArgs(ExportFormatType formatType, string filePath, List<PathExportData> exportData)
        {
            FormatType = formatType;
            FilePath = filePath;
            ExportData = exportData;
        }

        /// <summary>
        /// Used by the serializers. FormatType stays Csv and FilePath stays null, while ExportData
        /// starts as an empty list rather than null.
        /// </summary>
        public ConfigExportValueEventArgs()
        {
            ExportData = new List<PathExportData>();
        }
    }
}
