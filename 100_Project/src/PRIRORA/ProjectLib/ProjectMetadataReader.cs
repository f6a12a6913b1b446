/*
 * Fills in the FileMetadata shown for a zipped project archive by reading objects stored inside
 * the archive. The constructor registers three zip entries with a SerializedObjectZipHelper: the
 * legacy binary Clients.dat, the current Info.xml and the user notes file Notes.xml.
 * GetFileMetadata starts from the base metadata and the zip comments, prefers the XML metadata,
 * falls back to the legacy binary data, and marks archives under the system projects directory as
 * templates. Any failure while reading the archive is logged, and the partly filled metadata is
 * still returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class ProjectMetadataReader : FileMetadataReader
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProjectMetadataReader", SourceLevels.Warning);
        /// <summary>
        /// These ids are the keys of the dictionary that GetObjectsFromZip returns, so each must
        /// match the ObjectId registered in the constructor.
        /// </summary>
        private const string CurrentXmlId = "CurrentXML";
        private const string LegacyBinId = "LegacyBin";
        private const string UserNotesId = "ProjXMLUserNotes";

        private readonly SerializedObjectZipHelper zipHelper = new SerializedObjectZipHelper();

        public ProjectMetadataReader()
        {
            // The legacy entry is read with the restricting binder, so only types a ProjectInfo
            // can hold are created.
            LegacyMetadataSerializationBinder binder = new LegacyMetadataSerializationBinder();
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
                            {
                                ObjectId = LegacyBinId,
                                ObjectType = typeof (ProjectInfo),
                                Serializer = SerializerType.Binary,
                                BinSerializerBinder = binder,
                                ZipEntry = "Clients.dat"
                            });
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
                            {
                                ObjectId = CurrentXmlId,
                                ObjectType = typeof (ProjectMetadata),
                                Serializer = SerializerType.Xml,
                                ZipEntry = "Info.xml"
                            });
            zipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData
                            {
                                ObjectId = UserNotesId,
                                ObjectType = typeof (ArchiveNotes),
                                Serializer = SerializerType.Xml,
                                ZipEntry = "Notes.xml"
                            });
        }

        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            string path = item.ItemFullPath;
            FileMetadata fileMetadata = base.GetFileMetadata(item);
            // The zip comments are read before the try block, so an error there is not caught by
            // the handler below.
            GetZipFileComments(fileMetadata, item.ItemFullPath);

            try
            {
                Dictionary<string, SerializedObjectZipHelper.ObjectData> objectDatas =  zipHelper.GetObjectsFromZip(path);
                if(objectDatas.ContainsKey(CurrentXmlId))
                {
                    ProjectMetadata metadata = (ProjectMetadata) objectDatas[CurrentXmlId].TheObject;
                    fileMetadata.ModelStr = metadata.SystemModel.ToDescription();
                    // An empty or missing sample rate string is shown as Unknown, and the same
                    // value goes into SystemInfo on the next line.
                    fileMetadata.SampleRateStr = string.IsNullOrEmpty(metadata.SystemSampleRateStr) ? "Unknown" : metadata.SystemSampleRateStr;
                    fileMetadata.SystemInfo = ProjectMetadata.MakeSystemInfoStr(fileMetadata.ModelStr, fileMetadata.SampleRateStr);

                    fileMetadata.ModTime = metadata.LastSavedTime.ToString();
                    fileMetadata.DataVersionInfo = "V" + metadata.MajorVersion + "." + metadata.MinorVersion;
                    fileMetadata.SystemVersionInfo = metadata.SystemSoftwareVersionsStr;
                    // Broadcast is tested before Live; a model in neither family is marked
                    // Unknown.
                    fileMetadata.Product = metadata.SystemModel.IsInBroadcastFamily()
                                                  ? FileMetadata.ProductFamily.Broadcast
                                                  : (metadata.SystemModel.IsInLiveFamily()
                                                         ? FileMetadata.ProductFamily.Live
                                                         : FileMetadata.ProductFamily.Unknown);

                    // Notes are read only together with current XML metadata; legacy archives
                    // leave Notes unset.
                    if(objectDatas.ContainsKey(UserNotesId))
                    {
                        ArchiveNotes notes = (ArchiveNotes)objectDatas[UserNotesId].TheObject;
                        fileMetadata.Notes = notes.UserEditableNotes;
                    }
                }
                else if(objectDatas.ContainsKey(LegacyBinId))
                {
                    // Legacy data has no sample rate or save time, so 48000 Hz is assumed and the
                    // archive file's last write time is used as the modification time; the product
                    // is always Live.
                    ProjectInfo info = (ProjectInfo) objectDatas[LegacyBinId].TheObject;
                    fileMetadata.SystemInfo = ProjectMetadata.MakeSystemInfoStr(info.SystemModel.ToDescription(),
                                                                           DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate
                                                                                           .Rate48000));
                    fileMetadata.ModelStr = info.SystemModel.ToDescription();
                    fileMetadata.SampleRateStr = DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.Rate48000);
                    fileMetadata.ModTime = File.GetLastWriteTime(path).ToString();
                    fileMetadata.DataVersionInfo = "V" + info.MajorVersion + "." + info.MinorVersion;
                    fileMetadata.SystemVersionInfo = info.SystemSoftwareVersion;
                    fileMetadata.Product = FileMetadata.ProductFamily.Live;
                }

                // This is a plain case-sensitive prefix test, so the path must start with the
                // directory string exactly as written.
                if(path.StartsWith(SystemFilePaths.SystemProjectsDir))
                    fileMetadata.IsSystemTemplateItem = true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and any fields set before the failure stay
                // in the returned metadata.
                Log.TraceEvent(TraceEventType.Error, 0, "Problems getting metadata for item {0}: {1}", path, ex.Message);
            }
            
            return fileMetadata;
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return itemName.GetNameWithoutFinalExtension();
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return SystemFilePaths.SystemProjectsDir;
        }
    }
}
