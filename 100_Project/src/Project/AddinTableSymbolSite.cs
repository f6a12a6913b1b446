/*
 * Copies one fixed source path into the server's background area and then asks the background for
 * its last saved directory. When that directory is known, it is recorded in FeedbackData as a
 * copy-to-background directory modification.
 */
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Copy the file to the background dir when backgrounding
    /// </summary>
    internal class AddinTableSymbolSite : WorkElement
    {
        public AddinTableSymbolSite(WorkElement parent, string description, string path) : base(parent, description)
        {
            sourcePath = path;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourcePath);
            var lastDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // A null last-saved directory adds no entry at all, so FeedbackData stays empty for
            // that run.
            if (lastDir != null)
            {
                // The entry is marked as a directory and uses that directory's full path and its
                // last write time as the modification time.
                var modData = new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath = lastDir.FullName,
                    ModificationTime = lastDir.LastWriteTime,
                    IsDir = true
                };

                FeedbackData.Add(modData);
            }
        }

        private readonly string sourcePath;
    }
}
