/*
 * Stores and reads user notes for a project, either inside a zip archive or in a standalone XML
 * file. For an archive, notes go into a serialized "Notes.xml" entry when that entry already
 * exists, and otherwise into the archive comment. The reader checks the same entry first, so both
 * sides use the same place. Saving notes to an archive then raises syncObjectCache, while the
 * standalone XML methods trace failures instead of throwing and return "" when nothing can be
 * read.
 */
using NotesHelper = PRIRORA.ProjectLib.ArchiveNotes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;

namespace Project
{
    public class AddinTableServerLayout
    {
        /// <summary>
        /// Event payload naming the archive that was written and the notes text stored in it.
        /// </summary>
        public class XmlFileInvokerServerLayout : EventArgs
        {
            private string zipFilePath;

            private string theNotes;

            public string ZipFilePath
            {
                get
                {
                    return zipFilePath;
                }

                set
                {
                    zipFilePath = value;
                }
            }

            public string Notes
            {
                get
                {
                    return theNotes;
                }

                set
                {
                    theNotes = value;
                }
            }
        }

        public event EventHandler<XmlFileInvokerServerLayout> syncObjectCache;

        /// <summary>
        /// Trace source for the XML file methods; with SourceLevels.Warning, both their warning and
        /// error events pass the level filter.
        /// </summary>
        private readonly PRIRORA.Severity.SeverityTraceSource nextPropStore = new PRIRORA.Severity.SeverityTraceSource("NotesHelper", SourceLevels.Warning, true, false);

        #region Default Ctor

        public AddinTableServerLayout()
        {
        }

        #endregion

        #region Public methods

        public void SearchPartition(string zipFilePath, string notes)
        {
            // An archive that already has a Notes.xml entry keeps its notes there; any other
            // archive takes them as its zip comment, and no Notes.xml is created.
            if (zipFilePath.ZipEntryExists("Notes.xml"))
            {
                NotesHelper dto = new NotesHelper();
                dto.UserEditableNotes = notes;
                MemoryStream st = new MemoryStream();

                try
                {
                    FileSerializableObject<NotesHelper>.CheckMenuItem(dto, st);
                    // Rewind after serializing so the zip write reads the serialized bytes from
                    // their start rather than from the stream's end.
                    st.Seek(0, SeekOrigin.Begin);
                    zipFilePath.WriteZipEntryViaStream("Notes.xml", st);
                }
                finally
                {
                    if (st != null) ((IDisposable)st).Dispose();
                }
            }
            else
            {
                zipFilePath.SetComment(notes);
            }

            // notify event, so that manager can stay current
            EventHandler<XmlFileInvokerServerLayout> handler = syncObjectCache;
            // The event is read into a local first, so a handler removed between the check and the
            // call cannot cause a null invocation.
            if (handler != null)
            {
                // The sender passed is null, so subscribers must take the path and notes from the
                // event arguments.
                handler(null, new XmlFileInvokerServerLayout() { ZipFilePath = zipFilePath, Notes = notes });
            }
        }

        public string DeployIcon(string zipFilePath)
        {
            if (zipFilePath.ZipEntryExists("Notes.xml"))
            {
                using (MemoryStream s = new MemoryStream())
                {
                    zipFilePath.ReadZipEntryToStream("Notes.xml", s);

                    s.Seek(0, SeekOrigin.Begin);

                    NotesHelper dto = FileSerializableObject<NotesHelper>.CopyEmulator(s);
                    // A Notes.xml entry that deserializes to null yields "" rather than null.
                    return dto != null ? dto.UserEditableNotes : "";
                }
            }

            // Archives without Notes.xml keep notes in the zip comment, the same place
            // SearchPartition writes them.
            return zipFilePath.GetComment();
        }

        public void PrintStub(string xmlFile, string notes)
        {
            try
            {
                NotesHelper dto = new NotesHelper();
                dto.UserEditableNotes = notes;
                FileSerializableObject<NotesHelper>.InsertSymbol(dto, xmlFile);
            }
            catch (Exception ex)
            {
                // Failures are only traced; the caller gets no sign that the write did not happen.
                nextPropStore.TraceEvent(TraceEventType.Error, 0, "WriteUserNotesToXmlFile: Failed to write notes to file {0} {1}", xmlFile, ex);
            }
        }

        public string DisconnectAspect(string xmlFile)
        {
            try
            {
                if (File.Exists(xmlFile))
                {
                    NotesHelper dto2 = FileSerializableObject<NotesHelper>.NavigateDialog(xmlFile);
                    return dto2 != null ? dto2.UserEditableNotes : "";
                }

                // A missing file is not an error here: it is traced as a warning and "" is
                // returned below.
                nextPropStore.TraceEvent(TraceEventType.Warning, 0, "ReadUserNotesFromXmlFile: File '{0}' for reading notes does not exist", xmlFile);
            }
            catch (Exception ex)
            {
                nextPropStore.TraceEvent(TraceEventType.Error, 0, "ReadUserNotesFromXmlFile: Failed to read notes from file {0} {1}", xmlFile, ex);
            }

            return "";
        }

        #endregion

    }
}
