/*
 * Builds FileMetadata for preset files stored as zip archives. The constructor registers four XML
 * entries with the zip helper, each keyed by an object id. GetFileMetadata reads whichever entries
 * the archive holds and picks one result type by precedence: path preset, then FX slot, then FX
 * rack, then the base reader's default. It then fills the shared generic fields and flags files
 * under the system presets directory. Whatever fails inside that step, a FileMetadata is still
 * returned, with zip comments and a display name added.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Presets.Metadata;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;

namespace AudioServer
{
    /// <summary>
    /// Reads metadata from preset files.
    /// </summary>
    class MenuItemStack : FileMetadataReader
    {
        /// <summary>
        /// These ids are the keys that GetObjectsFromZip returns, so they must match the ObjectId
        /// values registered in the constructor.
        /// </summary>
        private const string GenericPresetObjectId = "GenericPresetFileXML";
        private const string PathPresetObjectId = "PathPresetXML";
        private const string FxSlotObjectId = "FxSlotXML";
        private const string FxRackObjectId = "FxRackXML";

        /// <summary>
        /// Trace source for tracing.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("PresetMetadataReader", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Holds the entry registrations made in the constructor; GetFileMetadata depends on them
        /// being in place.
        /// </summary>
        private readonly SerializedObjectZipHelper _zipHelper = new SerializedObjectZipHelper();
        /// <summary>
        /// Used only when metadata strings do not parse, to derive a regularity or rack type from
        /// the file name extension.
        /// </summary>
        private readonly PresetFileExtensionParser _extensionParser = new PresetFileExtensionParser();

        public MenuItemStack()
        {
            // The generic entry may sit in the same archive as any of the three specific entries;
            // ReadGenericMetadata reads it separately.
            _zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = GenericPresetObjectId,
                ObjectType = typeof(PresetMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "metadata.xml"
            });

            _zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = PathPresetObjectId,
                ObjectType = typeof(PathPresetMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "PathPresetMetadata.xml"
            });

            _zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = FxSlotObjectId,
                ObjectType = typeof(FxSlotPresetMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "FxSlotPresetMetadata.xml"
            });

            _zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = FxRackObjectId,
                ObjectType = typeof(FxRackPresetMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "FxRackPresetMetadata.xml"
            });
        }

        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            FileMetadata metadata = null;
            var filePath = item.ItemFullPath;

            try
            {
                var objects = _zipHelper.GetObjectsFromZip(filePath);
                // The checks run in order, so an archive holding both a path entry and an FX slot
                // entry yields path metadata.
                if (objects.ContainsKey(PathPresetObjectId))
                {
                    metadata = MakePathMetadata((PathPresetMetadata)objects[PathPresetObjectId].TheObject, filePath);
                }
                else if (objects.ContainsKey(FxSlotObjectId))
                {
                    metadata = MakeFxSlotMetadata((FxSlotPresetMetadata)objects[FxSlotObjectId].TheObject, filePath);
                }
                else if (objects.ContainsKey(FxRackObjectId))
                {
                    metadata = MakeFxRackMetadata((FxRackPresetMetadata)objects[FxRackObjectId].TheObject, filePath);
                }
                else
                {
                    // Archives with none of the specific entries fall back to the base reader's
                    // metadata.
                    metadata = GetDefaultFileMetadata(item);
                }

                // This runs after the type choice so the generic fields go onto whichever object
                // was created.
                ReadGenericMetadata(metadata, objects, filePath);
                
                // Only files under the system presets directory are marked as system template
                // items.
                if (filePath.StartsWith(PRIRORA.TempestUtils.SystemFilePaths.SystemPresetsDir))
                {
                    metadata.IsSystemTemplateItem = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in reading, casting or parsing lands here. If it happens after
                // metadata was assigned, the partly filled object is still returned.
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Problems getting metadata for item {0}: {1}", filePath, ex.Message);
            }

            // Covers a failure before any assignment, so callers never get null.
            if (metadata == null)
            {
                metadata = new FileMetadata();
            }

            // Comments and display name are added on every path, including after an exception.
            GetZipFileComments(metadata, filePath);

            base.GetDisplayName(metadata, filePath);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                string.Format("returning metadata type {0} for {1}", metadata.GetType(), filePath));            

            return metadata;
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithNoExtensions(itemName);
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return PRIRORA.TempestUtils.SystemFilePaths.SystemPresetsDir;
        }

        private FileMetadata GetDefaultFileMetadata(DirItem dirItem)
        {
            // Calls the base implementation explicitly; a plain call to GetFileMetadata would
            // re-enter this override.
            return base.GetFileMetadata(dirItem);
        }

        /// <summary>
        /// Make a FileMetadata object containing path preset information.
        /// </summary>
        /// <param name="metadata">Preset metadata from file</param>
        /// <param name="filePath">Full path to metadata file</param>
        /// <returns>FileMetadata object</returns>
        private PathPresetFileMetadata MakePathMetadata(PathPresetMetadata metadata, string filePath)
        {
            var retVal = new PathPresetFileMetadata();
            foreach (var stringVal in metadata.SavedPresetUISectionStrList)
            {
                PresetUISection uiSection;
                // Unparseable section names are skipped with a warning, so the list holds only
                // valid sections. Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse(stringVal, out uiSection))
                {
                    retVal.AddPresetUISectionToList(uiSection);
                }
                else
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        string.Format("MakePathMetadata called for {0} {1} has an invalid preset UI definition - {2}", filePath,
                            retVal, stringVal));
                }
            }
            AssignerRegularity regularity;
            // When the stored string does not parse, the regularity is taken from the file name
            // extension.
            retVal.SavedPresetPathRegularity = Enum.TryParse(metadata.PathRegularityStr, out regularity) ? regularity : GetRegularityFromExtension(filePath);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                string.Format("MakePathMetadata called for {0} {1}", filePath, retVal));
            return retVal;
        }

        /// <summary>
        /// Make a FileMetadata object containing FX plugin preset information.
        /// </summary>
        /// <param name="metadata">Preset metadata from file</param>
        /// <param name="filePath">Full path to metadata file</param>
        /// <returns>FileMetadata object</returns>
        private FxSlotPresetFileMetadata MakeFxSlotMetadata(FxSlotPresetMetadata metadata, string filePath)
        {
            var retVal = new FxSlotPresetFileMetadata();
            EffectsRackType rackType;
            // The rack type falls back to the extension in the same way as the path regularity.
            if (Enum.TryParse(metadata.EffectsRackTypeStr, out rackType))
            {
                retVal.SavedEffectsRackSlotType = rackType;
            }
            else
            {
                retVal.SavedEffectsRackSlotType = GetEffectsRackTypeFromExtension(filePath);
            }

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                string.Format("MakeFxSlotMetadata called for {0} {1}", filePath, retVal));

            return retVal;
        }

        /// <summary>
        /// Make a FileMetadata object containing FX rack preset information.
        /// </summary>
        /// <param name="metadata">Preset metadata from file</param>
        /// <param name="filePath">Full path to metadata file</param>
        /// <returns>FileMetadata object</returns>
        private FxRackSlotPresetFileMetadata MakeFxRackMetadata(FxRackPresetMetadata metadata, string filePath)
        {
            // Rack and slot preset counts are copied from the metadata's ClearStore and ClearView
            // values as they stand.
            var retVal = new FxRackSlotPresetFileMetadata
            {
                NumSavedRackPresets = metadata.ClearStore,
                NumSavedSlotPresets = metadata.ClearView
            };

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                string.Format("MakeFxRackMetadata called for {0} ({1},{2})", filePath, metadata.ClearStore, metadata.ClearView));

            return retVal;
        }

        private static void ReadGenericMetadata(FileMetadata data, Dictionary<string, SerializedObjectZipHelper.ObjectData> serializedObjects, string filePath)
        {
            // The sample rate is always set to "Unknown", whether or not the generic entry is
            // present.
            data.SampleRateStr = "Unknown";
            if (serializedObjects.ContainsKey(GenericPresetObjectId))
            {
                var presetMetadata = (PresetMetadata)serializedObjects[GenericPresetObjectId].TheObject;
                data.ModelStr = presetMetadata.Model.ToString();
                // For example, major version 3 and minor version 2 give "V3.2".
                data.DataVersionInfo = "V" + presetMetadata.DataMajorVersion + "." + presetMetadata.DataMinorVersion;
                data.SystemVersionInfo = presetMetadata.SystemSoftwareVersion;
                // Broadcast is checked before Live, and any model in neither family counts as
                // Studio.
                data.Product = presetMetadata.Model.IsInBroadcastFamily() ? FileMetadata.ProductFamily.Broadcast : presetMetadata.Model.IsInLiveFamily() ? FileMetadata.ProductFamily.Live : FileMetadata.ProductFamily.Studio;
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ReadGenericMetadata called for " + filePath);
            }
            else
            {
                // Without a generic entry only the model string is set, to Desktop; the version
                // and product fields are left as they were.
                data.ModelStr = Model.Desktop.ToString();
            }
        }

        private EffectsRackType GetEffectsRackTypeFromExtension(string filePath)
        {
            return _extensionParser.GetEffectsRackTypeFromFileNameExtension(filePath);
        }

        private AssignerRegularity GetRegularityFromExtension(string filePath)
        {
            return _extensionParser.GetRegularityFromFileNameExtension(filePath);
        }
    }
}
