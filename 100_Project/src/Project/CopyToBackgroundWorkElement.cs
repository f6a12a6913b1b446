/*
 * Copies a directory into the server's background store. When the store then reports a last saved
 * directory, that directory's path and last write time are logged as a file modification feedback
 * entry.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    internal class CopyToBackgroundWorkElement : WorkElement
    {
        private readonly string sourceDir;

        public CopyToBackgroundWorkElement(WorkElement parent, string description, string directory)
            : base(parent, description)
        {
            sourceDir = directory;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyBackground(sourceDir);

            DirectoryInfo dirInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // A null result adds no feedback, but the copy above has still been carried out.
            if (dirInfo != null)
            {
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath = dirInfo.FullName,
                    ModificationTime = dirInfo.LastWriteTime,
                    IsDir = true
                });
            }
        }
    }
}
