using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.IO;

namespace Project
{
    /// <summary>
    /// Command created to send notes as asynchronous operation instead of blocking the client timeline
    /// </summary>
    public class SelectionSettings : WorkElementData, IProjectFile
    {
        /// <summary>
        /// Backing field for notes.
        /// </summary>
        private ArchiveNotes notes;
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionSettings"/> class.
        /// </summary>
        public SelectionSettings()
        {
        }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>The notes.</value>
        public ArchiveNotes Notes
        {
            get { return notes; }
            set { notes = value; }
        }


        /// <summary>
        /// Saves to file system.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SaveToFileSystem(string path)
        {
            // Notes are always saved as Notes.xml under the given folder, so an existing file
            // there is replaced.
            FileSerializableObject<ArchiveNotes>.ToggleConnection(Notes, Path.Combine(path, ItemDetails()));
        }

        /// <summary>
        /// Loads from file system.
        /// </summary>
        /// <param name="path">The path.</param>
        public void LoadFromFileSystem(string path)
        {
            // Loading uses the same file name as saving, so notes written by SaveToFileSystem are
            // read back from the same folder.
            Notes = FileSerializableObject<ArchiveNotes>.IncreasePane(Path.Combine(path, ItemDetails()));
        }

        /// <summary>
        /// Items the name.
        /// </summary>
        /// <returns></returns>
        public string ItemDetails()
        {
            const string notesFile = "Notes.xml";
            return notesFile;
        }
    }
}
