using System.IO;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Deployment Notes information
    /// </summary>
    public class DeploymentSite : WorkElementData, IProjectFile
    {
        private ArchiveNotes mProjectNotes;

        /// <summary>
        /// Project Creation and Modification Notes 
        /// </summary>
        public ArchiveNotes Notes
        {
            get => mProjectNotes;
            set => mProjectNotes = value;
        }

        /// <summary>
        /// Save the Notes in a file
        /// </summary>
        /// <param name="path">dir path</param>
        public void SaveToFileSystem ( string path)
        {
            // Save the project notes to path
            FileSerializableObject < ArchiveNotes > .ExtractTextFile  ( Notes, Path.Combine (path, ItemDetails ()));
        }
        /// <summary>
        /// This replaces Notes with whatever is read from Notes.xml in the given directory.
        /// </summary>
        public void LoadFromFileSystem(string path)
        {
	        Notes =
		        FileSerializableObject<ArchiveNotes>.ShowDatabase(Path.Combine(path, ItemDetails()));
        }

		/// <summary>
		/// Gets the save details of this item
		/// </summary>
		/// <returns>The file name to use when saving this item</returns>
		public string ItemDetails()
        {
            return "Notes.xml";
        }
    }
}
