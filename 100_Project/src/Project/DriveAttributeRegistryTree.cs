/*
 * Reads descriptive metadata for a project archive file. The base reader supplies the starting
 * record, and a zip helper set up in the constructor extracts up to three serialized objects from
 * named zip entries. When the XML project metadata is present, it fills model, sample rate, system
 * info, save time, versions, product family and user notes. Otherwise, if the binary project info
 * is present, it fills the same fields from that object with a fixed 96 kHz sample rate, the
 * file's write time and the Live family. Any exception is traced as an error, and the partly
 * filled record is still returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    public class DriveAttributeRegistryTree : PRIRORA.TalbeVik.FileSystem.FileMetadataReader
    {
        /// <summary>
        /// Each constant is the ObjectId under which an extracted object is registered and later
        /// looked up in the result of GetObjectsFromZip.
        /// </summary>
        private const string keywordsCount = "CurrentXML";
        private const string queryCache = "LegacyBin";
        private const string containerCollection = "ProjXMLUserNotes";

        /// <summary>
        /// Holds the three entry descriptions registered in the constructor, which GetMetadata
        /// relies on.
        /// </summary>
        private readonly SerializedObjectZipHelper categoryID = new SerializedObjectZipHelper();

        public DriveAttributeRegistryTree()
        {
            var categoryBinder = new StoreConverterRegistryTree();
            // The binary project info entry is the only one given a binder; the two XML entries
            // use DataContractSerializer without one.
            this.categoryID.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = queryCache,
                ObjectType = typeof(ProjectInfo),
                Serializer = SerializerType.BinaryFormatter,
                BinSerializerBinder = categoryBinder,
                ZipEntry = "Clients.dat"
            });

            this.categoryID.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = keywordsCount,
                ObjectType = typeof(ProjectMetadata),
                Serializer = SerializerType.DataContractSerializer,
                ZipEntry = "Info.xml"
            });

            this.categoryID.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = containerCollection,
                ObjectType = typeof(ArchiveNotes),
                Serializer = SerializerType.DataContractSerializer,
                ZipEntry = "Notes.xml"
            });
        }

        /// <summary>
        /// The Warning level still lets the Error events raised in GetMetadata pass the trace
        /// filter.
        /// </summary>
        private static readonly SeverityTraceSource userDataID = new SeverityTraceSource("ProjectMetadataReader", SourceLevels.Warning, true, false);
        public override FileMetadata GetMetadata(string itemPath)
        {
            // Starting from the base record means fields this method never sets keep their base
            // values, including when extraction throws.
            var filePath = base.GetMetadata(itemPath);
            try
            {
                var keywordsValue = this.categoryID.GetObjectsFromZip(itemPath);
                // XML metadata takes precedence, and the binary info is read only when the XML
                // object is absent.
                if (keywordsValue.ContainsKey(DriveAttributeRegistryTree.keywordsCount))
                {
                    var metadata = (ProjectMetadata)keywordsValue[DriveAttributeRegistryTree.keywordsCount].TheObject;
                    // Null or empty strings become "Unknown", so none of these three fields is
                    // left blank.
                    filePath.Model = string.IsNullOrEmpty(metadata.SystemModelStr) ? "Unknown" : metadata.SystemModelStr;
                    filePath.SampleRate = string.IsNullOrEmpty(metadata.SystemSampleRateStr) ? "Unknown" : metadata.SystemSampleRateStr;
                    filePath.SystemInfo = string.IsNullOrEmpty(metadata.SystemInfoStr) ? "Unknown" : metadata.SystemInfoStr;
                    filePath.ModTime = metadata.LastSavedTime.ToString();
                    // Builds the version label; for example, major 2 and minor 5 give "V2.5".
                    filePath.DataVersionInfo = "V" + metadata.MajorVersion + "." + metadata.MinorVersion;
                    filePath.SystemVersionInfo = metadata.SystemSoftwareVersionsStr;
                    // Broadcast is tested first, so a model in both families is reported as
                    // Broadcast, and a model in neither gets Unknown.
                    filePath.Product = metadata.SystemModel.IsInBroadcastFamily()
                        ? FileMetadata.ProductFamily.Broadcast
                        : metadata.SystemModel.IsInLiveFamily()
                            ? FileMetadata.ProductFamily.Live
                            : FileMetadata.ProductFamily.Unknown;

                    // Notes are read only on the XML metadata path; with binary info alone, the
                    // Notes field keeps its base value.
                    if (keywordsValue.ContainsKey(DriveAttributeRegistryTree.containerCollection))
                    {
                        var projArchiveNotes = (ArchiveNotes)keywordsValue[DriveAttributeRegistryTree.containerCollection].TheObject;
                        filePath.Notes = projArchiveNotes.UserEditableNotes;
                    }
                }
                else if (keywordsValue.ContainsKey(DriveAttributeRegistryTree.queryCache))
                {
                    var metadata = (ProjectInfo)keywordsValue[DriveAttributeRegistryTree.queryCache].TheObject;
                    // No sample rate is taken from the binary info; the 96 kHz display name is
                    // used for both the system info string and the sample rate field.
                    filePath.SystemInfo = ProjectMetadata.MakeSystemInfoStr(metadata.SystemModel.ToString(),
                        SampleRateDisplayNames.ToDisplayName(SampleRate.SampleRate96_0_kHz));
                    filePath.Model = metadata.SystemModel.ToString();
                    filePath.SampleRate = SampleRateDisplayNames.ToDisplayName(SampleRate.SampleRate96_0_kHz);
                    // Uses the file's last write time, since no save time is read from this
                    // object.
                    filePath.ModTime = File.GetLastWriteTime(itemPath).ToString();
                    filePath.DataVersionInfo = "V" + metadata.MajorVersion + "." + metadata.MinorVersion;
                    filePath.SystemVersionInfo = metadata.SystemSoftwareVersion;
                    // Archives read through the binary info are always reported as the Live
                    // family.
                    filePath.Product = FileMetadata.ProductFamily.Live;
                }
            }
            catch (Exception origInput)
            {
                // Any exception from extraction, casting or field access is logged with its
                // message only and then swallowed, so callers always get a record back.
                DriveAttributeRegistryTree.userDataID.TraceEvent(TraceEventType.Error, 0,
                                             "Problems getting metadata for item {0}: {1}", itemPath, origInput.Message);
            }

            return filePath;
        }

        /// <summary>
        /// Strips only the last extension, so "show.v2.proj" becomes "show.v2". A name with no dot,
        /// or whose only dot is at index 0 such as ".proj", is returned unchanged.
        /// </summary>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            var positionModel = itemName.LastIndexOf('.');
            return positionModel > 0 ? itemName.Substring(0, positionModel) : itemName;
        }
    }
}
