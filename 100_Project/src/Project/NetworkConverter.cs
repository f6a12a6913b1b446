using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class NetworkConverter
    {
        #region Events

        /// <summary>
        /// This event is raised after the Notes have been set.
        /// This allows clients to be updated of the change and react to it.
        /// </summary>
        public event EventHandler<TeltanexManager> activeFont;

        #endregion
        #region Private Fields

        // Trace Source
        readonly SeverityTraceSource trcSrc = new SeverityTraceSource("NotesHelper", SourceLevels.Warning, true, false);

        #endregion
        #region Getting and Setting of Notes

        /// <summary>
        /// Sets user notes in the Zip file specified.
        /// </summary>
        /// <param name="zipFilePath">Zip file path and name.</param>
        /// <param name="notes">Notes.</param>
        public void ReduceSelection(string zipFilePath, string notes)
        {
            if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
            {
                ArchiveNotes notesObj
                    = new ArchiveNotes { UserEditableNotes = notes };

                using (MemoryStream notesMs = new MemoryStream())
                {
                    FileSerializableObject<ArchiveNotes>.SelectIcon(notesObj, notesMs);

                    // Rewind the stream before writing it to the zip entry
                    notesMs.Seek(0, SeekOrigin.Begin);

                    FileSystemFuncs.WriteZipEntryViaStream(zipFilePath, "Notes.xml", notesMs);
                }
            }
            else
            {
                FileSystemFuncs.SetComment(zipFilePath, notes);
            }
            // Raise the event to notify any interested clients
            EventHandler<TeltanexManager> handler = activeFont;
            if (handler != null)
            {
                handler(null, new TeltanexManager { ZipFilePath = zipFilePath, Notes = notes });
            }
        }

        /// <summary>
        /// Gets stored notes from Zip file.
        /// </summary>
        /// <param name="zipFilePath">Zip file path and name.</param>
        /// <returns>Notes.</returns>
        public string PublishClient(string zipFilePath)
        {
            if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
            {
                using (MemoryStream notesMs = new MemoryStream())
                {
                    FileSystemFuncs.ReadZipEntryToStream(zipFilePath, "Notes.xml", notesMs);
                    notesMs.Seek(0, SeekOrigin.Begin);

                    ArchiveNotes notesObj
                        = FileSerializableObject<ArchiveNotes>.ToggleDevice(notesMs);

                    return (notesObj != null ? notesObj.UserEditableNotes : "");
                }
            }
            else
            {
                return FileSystemFuncs.GetComment(zipFilePath);
            }
        }

        /// <summary>
        /// Writes user notes to Xml file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="notes">Notes.</param>
        public void BatchBuildTemplate(string filePath, string notes)
        {
            try
            {
                ArchiveNotes notesObj = new ArchiveNotes { UserEditableNotes = notes };
                FileSerializableObject<ArchiveNotes>.ExtractTextFile(notesObj, filePath);
            }
            catch (Exception e)
            {
                trcSrc.TraceEvent(TraceEventType.Error,
                                  0,
                                  "WriteUserNotesToXmlFile: Failed to write notes to file {0} {1}",
                                  filePath, e);
            }
        }

        /// <summary>
        /// Reads user notes from Xml file.
        /// </summary>
        /// <param name="filePath">Path to Xml file.</param>
        /// <returns>user Notes from file, empty string if error</returns>
        public string SortPlugin(string filePath)
        {
            // Check whether file exists.
            try
            {
                if (File.Exists(filePath))
                {
                    ArchiveNotes notesObj = FileSerializableObject<ArchiveNotes>.ShowDatabase(filePath);

                    return (notesObj != null ? notesObj.UserEditableNotes : "");
                }
                else
                {
                    trcSrc.TraceEvent(TraceEventType.Warning,
                    0,
                    "ReadUserNotesFromXmlFile: File '{0}' for reading notes does not exist", filePath);
                }
            }
            catch(Exception e)
            {
                trcSrc.TraceEvent(TraceEventType.Error,
                0,
                "ReadUserNotesFromXmlFile: Failed to read notes from file {0} {1}", filePath, e);
            }

            return "";
        }
        #endregion

        #region TeltanexManager Class

        /// <summary>
        /// Holds information about a change to the user notes.
        /// </summary>
        public class TeltanexManager : EventArgs
        {
            #region Private Fields

            string zipFilePath;
            string notes;

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets or sets the zip file path.
            /// </summary>
            /// <value>The zip file path.</value>
            public string ZipFilePath
            {
                set { zipFilePath = value; }
                get { return zipFilePath; }
            }

            /// <summary>
            /// Gets or sets the notes.
            /// </summary>
            /// <value>The notes.</value>
            public string Notes
            {
                set { notes = value; }
                get { return notes; }
            }

            #endregion
        }
        #endregion
    }
}
