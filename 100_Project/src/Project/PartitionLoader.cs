/*
 * Reads a project file's metadata into a new FileMetadata, setting only its notes and returning it
 * even when reading fails.
 */
using ConnectivityDiscovery;

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class PartitionLoader
    {
        #region Constructors

        // Default empty constructor
        public PartitionLoader()
        {
        }
        #endregion

        #region Public Methods

        // Virtual so that plugins can derive new metadata readers for proj files from this class.
        public virtual FileMetadata SortPlugin(string filePath)
        {
            FileMetadata fileMetadata = new FileMetadata();

            try
            {
                // Notes are set from the file's comment only when this check on the path passes;
                // otherwise they are left untouched.
                if(Utils.BitmapEventArgsAspectToken.ToggleMethod(filePath))
                {
                    fileMetadata.Notes = FileSystemFuncs.GetComment(filePath);
                }
            }
            catch(System.Exception)
            {
                // Any exception from the check or the comment read ends up here, so callers get
                // this message instead of an exception.
                fileMetadata.Notes = "No valid information available for this item.";
            }

            return fileMetadata;
        }
        #endregion
    }
}
