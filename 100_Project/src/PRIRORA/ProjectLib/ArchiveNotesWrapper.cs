/*
 * Holds an ArchiveNotes object and moves it to and from a file named Notes.xml inside a given
 * directory, using the XML serializer of FileSerializableObject. Save and load both build the file
 * path from ItemDetails, so the two always agree on the name. A failed save is logged at error
 * level and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class ArchiveNotesWrapper : WorkElementData, IPerformsFileSystemOperations
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ArchiveNotesWrapper", SourceLevels.Information);
        private ArchiveNotes notes;

        public ArchiveNotes Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        public void SaveToFileSystem(string path)
        {
            try
            {
                FileSerializableObject<ArchiveNotes>.SerializeViaXmlSerializer(Notes, Path.Combine(path, ItemDetails()));
            }
            catch(Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                                     string.Format("Cannot save to file system: {0}", ex));
                throw;
            }
        }

        public void LoadFromFileSystem(string path)
        {
            // A failed read or deserialize goes straight to the caller, and Notes keeps its old
            // value because the assignment never runs.
            Notes = FileSerializableObject<ArchiveNotes>.DeserializeViaXmlSerializer(Path.Combine(path, ItemDetails()));
        }

        public string ItemDetails()
        {
            return "Notes.xml";
        }
    }
}
