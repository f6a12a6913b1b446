using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Base class from which DisplayNameCreator are derived. Different
    /// drives and OS's expect DisplayNames to be generated differently.
    /// This ensures we can create the right type of names for each
    /// drive and treat the platform differences in the same way.
    /// </summary>
    public abstract class DisplayNameCreator
    {
        /// <summary>
        /// The main method that actually assigns a
        /// name depending on the system type.
        /// </summary>
        /// <param name="di">The drive item to name.</param>
        public abstract void MakeDisplayName(DirItem di);

        /// <summary>
        /// A negative extnIndex means there is no extension, so the whole name becomes the base
        /// name and the extension is empty. For directories, only FileExtension is cleared.
        /// </summary>
        protected void SetNameAndExtension(DirItem di, int extnIndex)
        {
            if (di.IsDirectoryType)
            {
                di.FileExtension = String.Empty;
                return;
            }
            if (extnIndex < 0)
            {
                extnIndex = di.ItemName.Length;
            }
            di.ItemNameWithoutExtension = di.ItemName.Substring(0, extnIndex);
            di.FileExtension = di.ItemName.Substring(extnIndex);
        }
    }
}
