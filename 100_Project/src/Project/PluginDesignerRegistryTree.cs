/*
 * Stores and reads a user's notes in one of two places: inside a zip archive, or in a standalone
 * XML file. For an archive, notes go into a serialized ArchiveNotes "Notes.xml" entry if the
 * archive already has one, otherwise into the zip comment. Reading uses the same test, so it finds
 * notes wherever they were written. Writing to an archive raises NoteUpdatedEvent, while the XML
 * file methods catch and log every exception and fall back to an empty string.
 */
namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.ProjectLib;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;

    public class PluginDesignerRegistryTree
    {
        #region Fields

        /// <summary>
        /// A per-instance trace source used only by the XML file methods.
        /// </summary>
        private readonly SeverityTraceSource notesInfo =
            new SeverityTraceSource("NotesHelper", SourceLevels.Warning, true, false);

        #endregion

        #region Public Events

        /// <summary>
        /// Raised after each archive write by DetachBookmark, always with a null sender.
        /// </summary>
        public event EventHandler<NodeInvokerRegistryTree> NoteUpdatedEvent;

        #endregion

        #region Public Methods

        /// <summary>
        /// Used by the receiver to store a note in a showfile, as an archive note or as a zip comment.
        /// </summary>
        public void DetachBookmark(string zipFilePath, string notes)
        {
            // An archive without a Notes.xml entry never gets one here; its notes always go to the
            // zip comment.
            if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
            {
                ArchiveNotes archiveNotes = new ArchiveNotes { UserEditableNotes = notes };

                using (MemoryStream ms = new MemoryStream())
                {
                    FileSerializableObject<ArchiveNotes>.HideMethod(archiveNotes, ms);
                    // Serializing leaves the stream positioned at its end, so it is rewound before
                    // the entry is written from it.
                    ms.Seek(0, SeekOrigin.Begin);
                    FileSystemFuncs.WriteZipEntryViaStream(zipFilePath, "Notes.xml", ms);
                }
            }
            else
            {
                FileSystemFuncs.SetComment(zipFilePath, notes);
            }

            // Copying to a local first means a handler removed on another thread between the null
            // check and the call cannot cause a null invocation.
            EventHandler<NodeInvokerRegistryTree> tmpEvent = NoteUpdatedEvent;
            if (tmpEvent != null)
            {
                // Only reached if the write above did not throw, so subscribers are not notified
                // of a failed write.
                tmpEvent(
                    null, new NodeInvokerRegistryTree() { ZipFilePath = zipFilePath, Notes = notes });
            }
        }

        /// <summary>
        /// Used by the sender to retrieve a note from a showfile.
        /// </summary>
        /// <returns>
        /// The user editable notes.
        /// </returns>
        public string JoinAspect(string zipFilePath)
        {
            if (FileSystemFuncs.ZipEntryExists(zipFilePath, "Notes.xml"))
            {
                using (MemoryStream viewStream = new MemoryStream())
                {
                    FileSystemFuncs.ReadZipEntryToStream(zipFilePath, "Notes.xml", viewStream);
                    viewStream.Seek(0, SeekOrigin.Begin);

                    // A null deserialization result gives an empty string rather than an
                    // exception.
                    var result = FileSerializableObject<ArchiveNotes>.DisposeDirectory(viewStream);

                    return result != null ? result.UserEditableNotes : "";
                }
            }
            else
            {
               // Used when there is no Notes.xml entry, the same case in which DetachBookmark
               // writes the zip comment.
               return FileSystemFuncs.GetComment(zipFilePath);
            }
        }

        /// <summary>
        /// Writes the user's notes to xml file.  Note: Throws no exceptions.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="notes">Notes.</param>
        public void UnregisterEditor(string filePath, string notes)
        {
            // Any serialization or I/O failure is only logged, so the caller cannot tell whether
            // the notes were saved.
            try
            {
                ArchiveNotes userNotes = new ArchiveNotes() { UserEditableNotes = notes };

                FileSerializableObject<ArchiveNotes>.CheckMenuItem(userNotes, filePath);
            }
            catch (Exception ex)
            {
                notesInfo.TraceEvent(TraceEventType.Error, 0, "WriteUserNotesToXmlFile: Failed to write notes to file {0} {1}", filePath, ex);
            }
        }

        /// <summary>
        /// Reads the user's notes from xml file.  Note: Throws no exceptions.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>User notes.</returns>
        public string InsertPane(string filePath)
        {
            try
            {
                // A missing file is logged as a warning and falls through to the empty string
                // below.
                if (File.Exists(filePath))
                {
                    var fileData = FileSerializableObject<ArchiveNotes>.ExtractBuilder(filePath);
                    return fileData != null ? fileData.UserEditableNotes : "";
                }

                notesInfo.TraceEvent(TraceEventType.Warning, 0, "ReadUserNotesFromXmlFile: File '{0}' for reading notes does not exist", filePath);
            }
            catch (Exception ex)
            {
                notesInfo.TraceEvent(TraceEventType.Error, 0, "ReadUserNotesFromXmlFile: Failed to read notes from file {0} {1}", filePath, ex);
            }

            // Reached for a missing file or after any exception, so an empty string may mean
            // either no notes or a failure.
            return "";
        }

        #endregion

        /// <summary>
        /// The note updated handler args.
        /// </summary>
        public class NodeInvokerRegistryTree : EventArgs
        {
            #region Properties

            /// <summary>
            /// The archive path passed to DetachBookmark, letting handlers tell which archive
            /// changed.
            /// </summary>
            public string ZipFilePath { get; set; }

            public string Notes { get; set; }

            #endregion
        }
    }
}
