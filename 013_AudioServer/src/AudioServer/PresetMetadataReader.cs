/*
 * Builds directory-listing metadata for preset files by reading the serialized objects stored
 * inside each zip archive. The constructor registers four object kinds with the zip helper: a
 * generic metadata entry and three type-specific ones. GetFileMetadata reads every registered
 * object from the archive and picks one builder for the specific type, falling back to the base
 * reader. It then overlays the generic model and version fields and flags files under the system
 * presets directory. Any exception is traced and leaves an empty FileMetadata, and zip comments
 * and the display name are applied afterwards in every case.
 */
#region Using Directives

using PRIRORA.AudioServer.Presets.Metadata;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using System.Collections.Generic;

#endregion Using Directives

namespace AudioServer
{
    class PresetMetadataReader : FileMetadataReader
    {
        /// <summary>
        /// Holds the registrations made in the constructor, and GetObjectsFromZip returns the
        /// objects it finds keyed by each registration's ObjectId.
        /// </summary>
        private readonly SerializedObjectZipHelper zipHelper = new SerializedObjectZipHelper();
        readonly PresetFileExtensionParser extensionParser = new PresetFileExtensionParser();
        /// <summary>
        /// These ids are used both to register the entries and as keys into the dictionary read
        /// back from the zip, so each pair must stay identical.
        /// </summary>
        private const string genericPresetObjectId = "GenericPresetFileXML";
        private const string pathPresetObjectId = "PathPresetXML";
        private const string fxSlotObjectId = "FxSlotXML";
        private const string fxRackObjectId = "FxRackXML";
        public PresetMetadataReader()
        {
            // The generic metadata entry is the only one read with the Xml serializer; the three
            // type-specific entries below use DataContract.
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData()
            {
                ObjectId = genericPresetObjectId,
                ObjectType = typeof(PRIRORA.AudioServer.Presets.PresetMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "metadata.xml"
            }
            );
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData()
            {
                ObjectId = pathPresetObjectId,
                ObjectType = typeof(PRIRORA.AudioServer.Presets.PathPresetMetadata),
                Serializer = SerializerType.DataContract,
                ZipEntry = "PathPresetMetadata.xml"
            }
            );
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData()
            {
                ObjectId = fxSlotObjectId,
                ObjectType = typeof(PRIRORA.AudioServer.Presets.FxSlotPresetMetadata),
                Serializer = SerializerType.DataContract,
                ZipEntry = "FxSlotPresetMetadata.xml"
            }
            );
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData()
            {
                ObjectId = fxRackObjectId,
                ObjectType = typeof(PRIRORA.AudioServer.Presets.FxRackPresetMetadata),
                Serializer = SerializerType.DataContract,
                ZipEntry = "FxRackPresetMetadata.xml"
            }
            );
        }

        /// <summary>
        /// A missing zip entry only changes which branch is taken. A read, cast or build failure is
        /// caught so the caller still gets a FileMetadata object.
        /// </summary>
        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            FileMetadata metadata = null;
            string filePath = item.ItemFullPath;
            try
            {
                Dictionary<string, SerializedObjectZipHelper.ObjectData> objects = zipHelper.GetObjectsFromZip(filePath);
                // The checks run in a fixed order, so an archive holding several type-specific
                // entries is treated as a path preset first, then an FX slot, then an FX rack
                // preset.
                if (objects.ContainsKey(pathPresetObjectId))
                {
                    metadata = MakePathMetadata((PRIRORA.AudioServer.Presets.PathPresetMetadata)objects[pathPresetObjectId].TheObject, filePath);
                }
                else if (objects.ContainsKey(fxSlotObjectId))
                {
                    metadata = MakeFxSlotMetadata((PRIRORA.AudioServer.Presets.FxSlotPresetMetadata)objects[fxSlotObjectId].TheObject, filePath);
                }
                else if (objects.ContainsKey(fxRackObjectId))
                {
                    metadata = MakeFxRackMetadata((PRIRORA.AudioServer.Presets.FxRackPresetMetadata)objects[fxRackObjectId].TheObject, filePath);
                }
                else
                {
                    // An archive with none of the three type-specific entries gets the base class
                    // metadata, which still receives the generic fields below.
                    metadata = GetBaseFileMetadata(item);
                }

                // This runs for every branch and sets SampleRateStr, ModelStr and the other
                // generic fields on whichever object was built.
                ReadGenericMetadata(metadata, objects, filePath );

                // This is a case-sensitive string prefix test on the full path, so a differently
                // cased path to the same folder is not flagged.
                if( filePath.StartsWith(PRIRORA.UtilsLib.SystemFilePaths.SystemPresetsDir) ) 
                {
                    metadata.IsSystemTemplateItem = true;
                }
            }
            catch (System.Exception exc)
            {
                // Only the exception message is logged. If the failure comes after metadata was
                // assigned, the partly filled object is kept and returned.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Problems getting metadata for item {0}: {1}", filePath, exc.Message);
            }

            // This is reached when the failure came before any builder returned, and it keeps the
            // steps below from working on null.
            if (metadata == null)
            {
                metadata = new FileMetadata();
            }

            // Both calls run after the try block, so they also fill in metadata for files whose
            // zip contents could not be read.
            GetZipFileComments(metadata, filePath);
            GetDisplayName(metadata, filePath);

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("returning metadata type {0} for {1}", metadata.GetType(), filePath));
            return metadata;                                      
        }


        protected override string GetNameWithoutExtensions(string itemName)
        {
            return itemName.GetNameWithNoExtensions();
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return PRIRORA.UtilsLib.SystemFilePaths.SystemPresetsDir;
        }
        private FileMetadata GetBaseFileMetadata(DirItem item)
        {
            return base.GetFileMetadata(item);
        }

        /// <summary>
        /// Each saved UI section string that parses as a PresetUISection name or number is added,
        /// and any other string is skipped with a warning. If the stored regularity string does not
        /// parse, the regularity comes from the file name extension instead, and that yields NotSet
        /// when the extension is not recognised.
        /// </summary>
        private PathPresetFileMetadata MakePathMetadata(PRIRORA.AudioServer.Presets.PathPresetMetadata presetMetadata, string filePath)
        {
            PathPresetFileMetadata metadata = new PathPresetFileMetadata();
            foreach (string sectionStr in presetMetadata.SavedPresetUISectionStrList)
            {
                if (System.Enum.TryParse(sectionStr, out PresetUISection section))
                {
                    metadata.AddPresetUISectionToList(section);
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, string.Format("MakePathMetadata called for {0} {1} has an invalid preset UI definition - {2}", filePath, metadata, sectionStr));
                }
            }
            metadata.SavedPresetPathRegularity = System.Enum.TryParse(presetMetadata.PathRegularityStr, out AssignerRegularity regularity) ? regularity :
                GetRegularityFromFileName(filePath);

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("MakePathMetadata called for {0} {1}", filePath, metadata));

            return metadata;
        }

        /// <summary>
        /// A rack type string that does not parse falls back to the file name extension, which
        /// yields NoType when the extension is not recognised.
        /// </summary>
        private FxSlotPresetFileMetadata MakeFxSlotMetadata(PRIRORA.AudioServer.Presets.FxSlotPresetMetadata presetMetadata, string filePath)
        {
            FxSlotPresetFileMetadata metadata = new FxSlotPresetFileMetadata();
            if (System.Enum.TryParse(presetMetadata.EffectsRackTypeStr, out EffectsRackType rackType))
            {
                metadata.SavedEffectsRackSlotType = rackType;
            }
            else {
                metadata.SavedEffectsRackSlotType = GetEffectsRackTypeFromFileName(filePath);
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("MakeFxSlotMetadata called for {0} {1}", filePath, metadata));

            return metadata;
        }

        /// <summary>
        /// Only the two preset counts are copied; no parsing or fallback is involved.
        /// </summary>
        private FxRackSlotPresetFileMetadata MakeFxRackMetadata(PRIRORA.AudioServer.Presets.FxRackPresetMetadata presetMetadata, string filePath)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("MakeFxRackMetadata called for {0} ({1},{2})", filePath, presetMetadata.NumFxRackPresets, presetMetadata.NumFxSlotPresets));

            return new FxRackSlotPresetFileMetadata()
            {
                NumSavedRackPresets = presetMetadata.NumFxRackPresets,
                NumSavedSlotPresets = presetMetadata.NumFxSlotPresets,
            };
        }

        /// <summary>
        /// Static because it only touches its arguments and the static trace source. The sample
        /// rate string is set before the lookup, so it is set even when the generic entry is
        /// absent.
        /// </summary>
        private static void ReadGenericMetadata(FileMetadata metadata, Dictionary<string, SerializedObjectZipHelper.ObjectData> objects, string filePath)
        {
            // First of all, add generic metadata
            // Sample rate cannot be detected from the file
            metadata.SampleRateStr = "Unknown";
            if (objects.ContainsKey(genericPresetObjectId))
            {
                PRIRORA.AudioServer.Presets.PresetMetadata presetMetadata = (PRIRORA.AudioServer.Presets.PresetMetadata)objects[genericPresetObjectId].TheObject;
                metadata.ModelStr = presetMetadata.Model.ToString();
                // For example, major version 3 and minor version 1 give "V3.1".
                metadata.DataVersionInfo = "V" + presetMetadata.DataMajorVersion.ToString() + "." + presetMetadata.DataMinorVersion.ToString();
                metadata.SystemVersionInfo = presetMetadata.SystemSoftwareVersion;
                // The broadcast family is tested first, so a model that is in both families is
                // reported as Broadcast.
                metadata.Product = presetMetadata.Model.IsInBroadcastFamily() ? FileMetadata.ProductFamily.Broadcast : 
                    presetMetadata.Model.IsInLiveFamily() ? FileMetadata.ProductFamily.Live : FileMetadata.ProductFamily.Unknown;

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ReadGenericMetadata called for " + filePath);
            }
            else
            {
                // This has happened, maybe because of a high amount of nesting levels on the zip file
                metadata.ModelStr = Model.Unknown.ToString();
            }
        }

        /// <summary>
        /// Both fallbacks delegate to the shared extension parser, which reads the part before a
        /// ".fxpre" or ".preset" final extension.
        /// </summary>
        private EffectsRackType GetEffectsRackTypeFromFileName(string filePath)
        {
            return extensionParser.GetEffectsRackTypeFromFileNameExtension(filePath);
        }

        private AssignerRegularity GetRegularityFromFileName(string filePath)
        {
            return extensionParser.GetRegularityFromFileNameExtension(filePath);
        }

        /// <summary>
        /// Shared by all instances, including the static ReadGenericMetadata, and created with a
        /// Warning source level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PresetMetadataReader", System.Diagnostics.SourceLevels.Warning);
    }
}
