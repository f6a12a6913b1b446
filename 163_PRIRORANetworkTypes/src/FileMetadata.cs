/*
 * Holds descriptive information about a stored file in a form that can be serialized by both
 * WCF-style DataContract serialization and protobuf-net, with the derived metadata types
 * registered so they keep their concrete type when serialized. The constructor starts every string
 * member as empty so no string member starts null. Equality compares all ten members with ordinal
 * string matching and requires the same runtime type, while hashing uses only the display name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Each derived type appears twice, once as KnownType for DataContract and once as ProtoInclude
    /// for protobuf-net. The ProtoInclude numbers are the tags written for each subtype and must
    /// not clash with the ProtoMember numbers 1 to 10 below. Their order among the attributes does
    /// not matter, as 105 listed before 103 shows.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType( typeof( PathPresetFileMetadata ) )]
    [KnownType( typeof( FxSlotPresetFileMetadata ) )]
    [KnownType( typeof( FxRackSlotPresetFileMetadata ) )]
    [KnownType( typeof( CsvFileMetadata ) )]
    [KnownType( typeof( HtmlFileMetadata ) )]
    [KnownType( typeof( OfflineConfigFileMetadata ) )]
    [ProtoInclude( 100, typeof( PathPresetFileMetadata ) )]
    [ProtoInclude( 101, typeof( FxSlotPresetFileMetadata ) )]
    [ProtoInclude( 102, typeof( FxRackSlotPresetFileMetadata ) )]
    [ProtoInclude( 105, typeof( OfflineConfigFileMetadata ) )]
    [ProtoInclude( 103, typeof( CsvFileMetadata ) )]
    [ProtoInclude( 104, typeof( HtmlFileMetadata ) )]
    public class FileMetadata
    {
        /// <summary>
        /// The values are implicitly 0, 1 and 2 with Unknown as 0, so reordering them changes what
        /// stored numbers mean.
        /// </summary>
        public enum ProductFamily { Unknown, Live, Broadcast };

        //file info
        [DataMember]
        [ProtoMember(1)]
        public string DisplayName { get; set; }
        [DataMember]
        [ProtoMember(2)]
        public ProductFamily Product { get; set; }

        //user supplied
        [DataMember]
        [ProtoMember(3)]
        public string Notes { get; set; }
        //file metadata itself
        [DataMember]
        [ProtoMember(4)]
        public string ModelStr { get; set; }
        [DataMember]
        [ProtoMember(5)]
        public string SampleRateStr { get; set; }
        [DataMember]
        [ProtoMember(6)]
        public string ModTime { get; set; }
        [DataMember]
        [ProtoMember(7)]
        public string SystemInfo { get; set; }
        [DataMember]
        [ProtoMember(8)]
        public string DataVersionInfo { get; set; }
        [DataMember]
        [ProtoMember(9)]
        public string SystemVersionInfo { get; set; }
        [DataMember]
        [ProtoMember(10)]
        public bool IsSystemTemplateItem { get; set; }



        /// <summary>
        /// IsSystemTemplateItem is not set and stays at its default of false.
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

        public override bool Equals ( object obj )
        {
            if ( ReferenceEquals( null, obj ) ) return false;
            if ( ReferenceEquals( this, obj ) ) return true;
            // A FileMetadata never equals an instance of a derived type, even when every base
            // member matches.
            if ( obj.GetType() != GetType() ) return false;
            return Equals( ( FileMetadata ) obj );
        }

        /// <summary>
        /// Called directly, this overload makes no type check, so it compares only the base members
        /// listed here.
        /// </summary>
        public bool Equals ( FileMetadata other )
        {
            if ( ReferenceEquals( null, other ) ) return false;
            return string.Equals( DisplayName, other.DisplayName, StringComparison.Ordinal ) &&
                   Product == other.Product &&
                   string.Equals( Notes, other.Notes, StringComparison.Ordinal ) &&
                   string.Equals( ModelStr, other.ModelStr, StringComparison.Ordinal ) &&
                   string.Equals( SampleRateStr, other.SampleRateStr, StringComparison.Ordinal ) &&
                   string.Equals( ModTime, other.ModTime, StringComparison.Ordinal ) &&
                   string.Equals( SystemInfo, other.SystemInfo, StringComparison.Ordinal ) &&
                   string.Equals( DataVersionInfo, other.DataVersionInfo, StringComparison.Ordinal ) &&
                   string.Equals( SystemVersionInfo, other.SystemVersionInfo, StringComparison.Ordinal ) &&
                   Equals( IsSystemTemplateItem, other.IsSystemTemplateItem );
        }
        /// <summary>
        /// Only DisplayName feeds the hash, which stays consistent with Equals because equal
        /// objects have equal display names. DisplayName must not be null when this runs.
        /// </summary>
        public override int GetHashCode ()
        {
            return DisplayName.GetHashCode();
        }
        /// <summary>
        /// For example, a default instance yields "Product:Unknown, Info:, System:,  Data:, Write
        /// time:". DisplayName, Notes, ModelStr and SampleRateStr are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Product:{0}, Info:{1}, System:{2},  Data:{3}, Write time:{4}",
                Product, SystemInfo, SystemVersionInfo, DataVersionInfo, ModTime );
        }

    }

}
