/*
 * Base metadata record for files sent to clients, serialized by both protobuf-net and the data
 * contract serializer. The KnownType attributes let the data contract serializer accept each
 * listed subclass where the base is expected. The ProtoInclude tags 100 to 105 do the same for
 * protobuf-net; they must not clash with the base member tags 1 to 10 and must stay fixed once
 * data is exchanged. Equality compares every base property for objects of the same runtime type,
 * while the hash uses only DisplayName.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Superclass of the objects that hold the metadata for a preset file. The importer/exporter object that applies to
    /// that preset file should provide a subclass derived from this class.
    /// All classes are required to define a public default constructor. (If used in generic type argument.)
    /// </summary>
    [KnownType(typeof(PathPresetFileMetadata))]
    [KnownType(typeof(FxSlotPresetFileMetadata))]
    [KnownType(typeof(FxRackSlotPresetFileMetadata))]
    [KnownType(typeof(CsvFileMetadata))]
    [KnownType(typeof(HtmlFileMetadata))]
    [KnownType(typeof(FileAssignerArgs.Display.Metadata.OfflineConfigFileMetadata))]
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(PathPresetFileMetadata))]
    [ProtoInclude(101, typeof(FxSlotPresetFileMetadata))]
    [ProtoInclude(102, typeof(FxRackSlotPresetFileMetadata))]
    [ProtoInclude(103, typeof(CsvFileMetadata))]
    [ProtoInclude(104, typeof(HtmlFileMetadata))]
    [ProtoInclude(105, typeof(FileAssignerArgs.Display.Metadata.OfflineConfigFileMetadata))]
    public class FileMetadata {
        /// <summary>
        /// Unknown is set to 0, the enum's default value, so an unset Product reads as Unknown.
        /// </summary>
        public enum ProductFamily {
            Unknown=0,
            Live,
            Broadcast
        }

        /// <summary>
        /// Every string starts empty rather than null for objects built here, which lets
        /// GetHashCode call DisplayName.GetHashCode without a null check.
        /// </summary>
        public FileMetadata()
        {
            DisplayName = "";
            Notes = "";
            Product = ProductFamily.Unknown;
            ModelStr = "";
            SampleRateStr = "";
            ModTime = "";
            SystemInfo = "";
            DataVersionInfo = "";
            SystemVersionInfo = "";
        }

        #region Properties - default
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        [ProtoMember (1)] [DataMember] public string DisplayName { get; set; }
        [ProtoMember (2)] [DataMember] public ProductFamily Product { get; set; }
        [ProtoMember (3)] [DataMember] public string Notes { get; set; }
        [ProtoMember (4)] [DataMember] public string ModelStr { get; set; }
        [ProtoMember (5)] [DataMember] public string SampleRateStr { get; set; }
        [ProtoMember (6)] [DataMember] public string ModTime { get; set; }
        [ProtoMember (7)] [DataMember] public string SystemInfo { get; set; }
        [ProtoMember (8)] [DataMember] public string DataVersionInfo { get; set; }
        [ProtoMember (9)] [DataMember] public string SystemVersionInfo { get; set; }
        [ProtoMember (10)] [DataMember] public bool IsSystemTemplateItem { get; set; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global
        #endregion

        public override bool Equals (object obj)
        {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals (this, obj)) {
                return true;
            }
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance with matching fields. Only the base properties are then compared, not the
            // subclass ones.
            if (obj.GetType () != GetType ()) {
                return false;
            }
            return Equals ((FileMetadata)obj);
        }

        /// <summary>
        /// Compares all ten base properties, with ordinal comparison for the strings. other must
        /// not be null, since its properties are read directly.
        /// </summary>
        public bool Equals (FileMetadata other)
        {
            return string.Equals (DisplayName, other.DisplayName) && Product.Equals (other.Product) && string.Equals (Notes, other.Notes) 
                && string.Equals (ModelStr, other.ModelStr) && string.Equals (SampleRateStr, other.SampleRateStr) && string.Equals (ModTime, other.ModTime)
                && string.Equals (SystemInfo, other.SystemInfo) && string.Equals (DataVersionInfo, other.DataVersionInfo)
                && string.Equals (SystemVersionInfo, other.SystemVersionInfo) && Equals (IsSystemTemplateItem, other.IsSystemTemplateItem);
        }

        /// <summary>
        /// Stays consistent with Equals because equal objects always have equal DisplayName;
        /// objects that differ only in other fields share a hash.
        /// </summary>
        public override int GetHashCode ()
        {
            return DisplayName.GetHashCode ();
        }

        public override string ToString ()
        {
            return string.Format ("Product:{0}, Info:{1}, System:{2},  Data:{3}, Write time:{4}", Product, SystemInfo, SystemVersionInfo,
                DataVersionInfo, ModTime);
        }
    }
}
