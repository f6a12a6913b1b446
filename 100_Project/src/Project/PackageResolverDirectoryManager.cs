/*
 * Asks the project server to copy sourceDir into its background area, then reads the server's last
 * saved directory. When one is reported, it records that directory in FeedbackData as a directory
 * copy entry.
 */
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.ProjectLib.ProjectCallback;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ApplicationLib;
using PRIRORA.TalbeVikLib;
using PRIRORA.UtilsLib.MsgBoxes;

namespace Project
{
    // WorkElement that copies a directory to the background directory
    internal class PackageResolverDirectoryManager : WorkElement
    {
        public PackageResolverDirectoryManager(WorkElement parent, string description, string sourceDir)
            : base(parent, description)
        {
            this.sourceDir = sourceDir;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(this.sourceDir);

            var backgroundDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir(); // will now be a background dir

            // GetLastSavedDir may return null; the copy has still been requested, but no feedback
            // entry is added.
            if (backgroundDir != null)
            {
                // The entry's time is the directory's last write time, not the current time.
                var line = new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath = backgroundDir.FullName,
                    ModificationTime = backgroundDir.LastWriteTime,
                    IsDir = true
                };

                FeedbackData.Add(line);
            }
        }

        readonly string sourceDir;
    }
}
