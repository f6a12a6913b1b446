/*
 * Copies a source directory into the server's background area and, if the background then reports
 * a last saved directory, records that directory's full path and last write time as a directory
 * feedback entry.
 */
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class AssistantSiteOutlineAttribute : WorkElement
    {
        private readonly string sourceDir;

        public AssistantSiteOutlineAttribute(WorkElement parent, string description, string dir) 
            : base(parent, description)
        {
            sourceDir = dir;
        }


        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourceDir);

            var lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // A null last saved directory adds no feedback entry, though the copy has still run.
            if (lastSavedDir != null)
            {
                FeedbackData.Add(
                    new FileModificationLogData
                    {
                        ModificationType = FileModificationType.CopyToBackgroundDir,
                        FsPath = lastSavedDir.FullName,
                        ModificationTime = lastSavedDir.LastWriteTime,
                        IsDir = true
                    });
            }
        }
    }
}
