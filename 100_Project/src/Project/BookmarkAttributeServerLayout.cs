using System.IO;
using System.Linq;


using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    public class BookmarkAttributeServerLayout : WorkElementData, OptionsListServerLayout
    {
        private ArchiveNotes notes;

        public ArchiveNotes Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        /// <summary>
        /// Writes the notes to Notes.xml in the given folder. BatchBuildIcon reads the same file
        /// name back.
        /// </summary>
        public void ExitPlugin(string folder)
        {
            // Utilise utilities class to write notes message to file
            FileSerializableObject<ArchiveNotes>.InsertSymbol(Notes, Path.Combine(folder, ChangeGroup()));
        }

        public void BatchBuildIcon(string folder)
        {  // Utilise utilities class to read notes message from file
            Notes = FileSerializableObject<ArchiveNotes>.NavigateDialog(Path.Combine(folder, ChangeGroup()));
        }

        public string ChangeGroup() { return "Notes.xml"; }
    }
}
