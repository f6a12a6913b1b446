namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using NetworkTypes;

    public abstract class DisplayNameCreator
    {
        public abstract void MakeDisplayName(DirItem di);

        protected void SetNameAndExtension(DirItem di, int extnIndex)
        {
            // never show extension for directories in this method: handle in higher level methods
            if (di.IsDirectoryType)
            {
                // Directories keep ItemNameWithoutExtension unchanged here; only the extension is
                // cleared.
                di.FileExtension = "";
            }
                // just to be defensive we check that a "." index is valid: if not, we just use the extension position
                // as the position for both (effectively print no extension)
            else
            {
                // A negative index means no dot was found, so the whole name is used: "README"
                // gives name "README" and extension "".
                if (extnIndex < 0)
                {
                    extnIndex = di.ItemName.Length;
                }

                di.ItemNameWithoutExtension = di.ItemName.Substring(0, extnIndex);
                // The extension keeps its dot: "song.wav" with index 4 gives "song" and ".wav".
                di.FileExtension = di.ItemName.Substring(extnIndex);
            }
        }
    }
}
