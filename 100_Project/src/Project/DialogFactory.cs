using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    ///     Helper class for access to project notes. It uses the XMC-format for reading and
    ///     writing the notes which are then stored in an XML file.
    /// </summary>
    public class DialogFactory
    {
        private readonly SeverityTraceSource childHandler = new SeverityTraceSource(
            "NotesHelper", SourceLevels.Warning);

        /// <summary>
        ///     Event raised when the notes have been updated and the zip file
        ///     has been saved on disk
        /// </summary>
        public event EventHandler<VectorOptions> NotesUpdated;

        /// <summary>
        ///     Called by the GUI to save project notes.
        /// </summary>
        /// <param name="dataPath">Path to the project zip file</param>
        /// <param name="notes">The notes text</param>
        public void DetachMenu(string dataPath, string notes)
        {
            // Check if the zip file is a new format (has Notes.xml)
            if (FileSystemFuncs.ZipEntryExists(dataPath, "Notes.xml"))
            {
                var file = new ArchiveNotes {UserEditableNotes = notes};

                using (var stream = new MemoryStream())
                {
                    FileSerializableObject<ArchiveNotes>.UncheckAddin(file, stream);

                    stream.Seek(0, SeekOrigin.Begin);
                    FileSystemFuncs.WriteZipEntryViaStream(dataPath, "Notes.xml", stream);
                }
            }
            else // update the comment in the old format (notes not stored as XML file inside zip)
            {
                FileSystemFuncs.SetComment(dataPath, notes);
            }

            EventHandler<VectorOptions> handler = NotesUpdated;
            if (handler != null)
            {
                handler(null, new VectorOptions {ZipFilePath = dataPath, Notes = notes});
            }
        }

        /// <summary>
        ///     Used by the UI thread to read the current project notes.
        ///     This handles both old and new project notes formats.
        ///     If there is no notes file in the zip, it checks the comment (zip file header).
        /// </summary>
        /// <param name="dataPath">pathname of project zip file</param>
        /// <returns>project notes</returns>
        public string SearchServer(string dataPath)
        {
            // Check if the zip file is a new format (has Notes.xml)
            if (FileSystemFuncs.ZipEntryExists(dataPath, "Notes.xml"))
            {
                using (var stream = new MemoryStream())
                {
                    FileSystemFuncs.ReadZipEntryToStream(dataPath, "Notes.xml", stream);
                    stream.Seek(0, SeekOrigin.Begin);

                    ArchiveNotes file = FileSerializableObject<ArchiveNotes>.DisconnectBookmark(stream);
                    return file != null ? file.UserEditableNotes : "";
                }
            }
            return FileSystemFuncs.GetComment(dataPath);
        }

        public void OrderDisk(string filePath, string notes)
        {
            try
            {
                ArchiveNotes file = new ArchiveNotes {UserEditableNotes = notes};

                FileSerializableObject<ArchiveNotes>.ToggleConnection(file, filePath);
            }
            catch (Exception e)
            {
                childHandler.TraceEvent(TraceEventType.Error, 0,
                    "WriteUserNotesToXmlFile: Failed to write notes to file {0} {1}", filePath, e);
            }
        }

        public string RebuildStore(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    ArchiveNotes file = FileSerializableObject<ArchiveNotes>.IncreasePane(filePath);
                    return file != null ? file.UserEditableNotes : "";
                }
                childHandler.TraceEvent(TraceEventType.Information, 0,
                    "ReadUserNotesFromXmlFile: File '{0}' for reading notes does not exist", filePath);
            }
            catch (Exception e)
            {
                childHandler.TraceEvent(TraceEventType.Error, 0,
                    "ReadUserNotesFromXmlFile: Failed to read notes from file {0} {1}", filePath, e);
            }
            return "";
        }

        public class VectorOptions : EventArgs
        {
            // ReSharper disable MemberCanBePrivate.Global

            /// <summary>
            ///     Gets or sets pathname of the archive file on disk.
            /// </summary>
            public string ZipFilePath { get; set; }

            /// <summary>
            ///     Gets or sets the user notes
            /// </summary>
            public string Notes { get; set; }

            // ReSharper restore MemberCanBePrivate.Global
        }
    }
}
