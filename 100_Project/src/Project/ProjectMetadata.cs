/*
 * Builds a FileMetadata summary for a project zip file: the base class only takes the archive
 * comment as notes, while the derived reader deserializes registered zip entries and picks the
 * newer XML layout or the legacy binary layout. The derived class registers three entry
 * descriptions once in its constructor; each RebuildStore call asks the zip helper for whatever of
 * them the file holds and fills fields from the branch that matches. Both versions return a
 * metadata object even after a failure, so callers get partial or default values rather than an
 * exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.ProjectLib;
using PRIRORA.DisplayUtils.DisplayNames;


namespace Project
{
    public class RegistryStream
    {
        /// <summary>
        /// reads the metadata from binary or xml project files mainly
        /// to show surrounding informatiion about them
        /// </summary>
        /// <param name="dataPath">project file path</param>
        /// <returns>project metadata</returns>
        public virtual FileMetadata RebuildStore(string dataPath)
        {
            // Created before the try so that it can still be returned, empty or partly filled,
            // when reading fails.
            FileMetadata metadata = new FileMetadata();
            try
            {
                //Lets find out if we have access to read this file
                if (Utils.BookmarkTreePaneSite.EditConfig(dataPath))
                {
                    // Notes come from the zip comment only when the check above returns true;
                    // otherwise Notes keeps its default value.
                    metadata.Notes = FileSystemFuncs.GetComment(dataPath);
                }
            }
            catch (Exception)
            {
                // Any exception replaces the notes with fixed text instead of passing the error to
                // the caller.
                metadata.Notes = "No valid information available for this item.";
            }
            return metadata;
        }
    }

    /// <summary>
    /// gets the project file objects and make the metadata for the board
    /// </summary>
    public class ToolbarType : RegistryStream
    {

        #region constants and private field

        /// <summary>
        /// Keys into the dictionary returned by GetObjectsFromZip; each id is tied to one zip entry
        /// in the constructor.
        /// </summary>
        private const string ProjectId = "CurrentXML";
        
        private const string OldProjectId = "LegacyBin";
        private const string OldUserNotesId = "ProjXMLUserNotes";
        private readonly SeverityTraceSource userDataAvailable = new SeverityTraceSource(
            "ProjectMetadataReader", SourceLevels.Warning);
        private readonly SerializedObjectZipHelper containerInstance =
            new SerializedObjectZipHelper();

        #endregion

        /// <summary>
        /// initializes the reader for reading project zip files.
        /// </summary>
        public ToolbarType()
        {
            //  Client groups in plain binary format
            containerInstance.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = OldProjectId,
                ObjectType = typeof(ProjectInfo),
                Serializer = SerializerType.Binary,
                ZipEntry = "Clients.dat"
            });
            // New metadata and notes format. Non-envelope XML
            containerInstance.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = ProjectId,
                ObjectType = typeof(ProjectMetadata),
                Serializer = SerializerType.Xml,
                ZipEntry = "Info.xml"
            });
            // Notes.xml is registered here but read only in the CurrentXML branch; the legacy
            // branch takes its notes from the zip comment instead.
            containerInstance.AddObjectData(new SerializedObjectZipHelper.ObjectData
            {
                ObjectId = OldUserNotesId,
                ObjectType = typeof(ArchiveNotes),
                Serializer = SerializerType.Xml,
                ZipEntry = "Notes.xml"
            });
        }


        public override FileMetadata RebuildStore(string dataPath)
        {
            var metadata = new FileMetadata();
            try
            {
                // Holds only the registered objects found in the file, so the checks below choose
                // the layout from which keys are present.
                Dictionary<string, SerializedObjectZipHelper.ObjectData> projFile =
                    containerInstance.GetObjectsFromZip(dataPath);

                // Info.xml takes precedence, so a file that also holds Clients.dat is read as the
                // new format.
                if (projFile.ContainsKey(ProjectId))
                {
                    // new project files
                    var projMetadata = (ProjectMetadata)projFile[ProjectId].TheObject;

                    metadata.Model = String.IsNullOrEmpty(projMetadata.SystemSampleRateStr)
                        ? "Unknown"
                        : projMetadata.SystemSampleRateStr;
                    metadata.SampleRate = String.IsNullOrEmpty(projMetadata.SystemSampleRateStr)
                        ? "Unknown"
                        : projMetadata.SystemSampleRateStr;
                    metadata.SystemInfo = String.IsNullOrEmpty(projMetadata.SystemInfoStr)
                        ? "Unknown"
                        : projMetadata.SystemInfoStr;
                    // Uses the saved time stored in the project, not the file system time used by
                    // the legacy branch.
                    metadata.ModTime = projMetadata.LastSavedTime.ToString();

                    // Without Notes.xml, Notes is left at its default.
                    if (projFile.ContainsKey(OldUserNotesId))
                    {
                        var notes = (ArchiveNotes)projFile[OldUserNotesId].TheObject;
                        metadata.Notes = notes.UserEditableNotes;
                    }
                }
                else if (projFile.ContainsKey(OldProjectId))
                {
                    var projInfo = (ProjectInfo)projFile[OldProjectId].TheObject;

                    // Legacy files carry no sample rate here, so the system info string is always
                    // built with the 48 kHz display name.
                    metadata.SystemInfo =
                        ProjectMetadata.MakeSystemInfoStr(
                                projInfo.SystemModel.ToString(), SampleRateDisplayNames.ToDisplayName(SampleRate._48000));
                    // Reuses the base reader, which returns its fallback text if reading the
                    // comment fails.
                    metadata.Notes = base.RebuildStore(dataPath).Notes;
                    metadata.ModTime = File.GetLastWriteTime(dataPath).ToString();
                }

            }
            catch (Exception e)
            {
                // Only the message is logged; fields already assigned before the exception stay in
                // the returned metadata.
                userDataAvailable.TraceEvent(TraceEventType.Error, 0,
                    "Problems getting metadata for item {0}: {1}", dataPath, e.Message);
            }

            // When neither Info.xml nor Clients.dat is found, this is a fresh FileMetadata with no
            // fields set here.
            return metadata;
        }
    }
}
