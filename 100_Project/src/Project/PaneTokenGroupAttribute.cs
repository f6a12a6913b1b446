/*
 * Copies a source path to the server's background area, then logs a feedback entry for the last
 * saved background directory with its full name and last write time.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class PaneTokenGroupAttribute : WorkElement
    {
        private readonly string sourcePath;
        public PaneTokenGroupAttribute(WorkElement parent, string description, string path)
            : base(parent, description, null)
        {
            sourcePath = path;
        }

        protected override void DoTheWork()
        {
            Singleton<Project>.Instance.Server.Background.CopyToBackground(sourcePath);
            DirectoryInfo lastSavedDir = Singleton<Project>.Instance.Server.Background.GetLastSavedDir();
            // A null last saved directory means no log entry is added; the copy itself is not
            // checked.
            if (lastSavedDir != null)
            {
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath = lastSavedDir.FullName,
                    ModificationTime = lastSavedDir.LastWriteTime,
                    IsDir = true,
                });
            }
        }
    }
}
