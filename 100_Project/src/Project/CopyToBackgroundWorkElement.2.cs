/*
 * Copies the given show folder into the project server's background store and reports where the
 * copy landed. After the copy, the last saved background directory is recorded in FeedbackData as
 * a directory entry with its full path and last write time.
 */
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    class CopyToBackgroundWorkElement : WorkElement
    {
        private readonly string m_showFolder;

        public CopyToBackgroundWorkElement(WorkElement parent, string topicName, string showFolder) : base(parent, topicName)
        {
            m_showFolder = showFolder;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(m_showFolder);
            DirectoryInfo lastBackgroundDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // GetLastSavedDir can return null; in that case no feedback entry is added and no
            // error is raised.
            if (lastBackgroundDir != null)
            {
                FeedbackData.Add(new FileModificationLogData
                                       {
                                           ModificationType = FileModificationType.CopyToBackgroundDir,
                                           FsPath = lastBackgroundDir.FullName,
                                           ModificationTime = lastBackgroundDir.LastWriteTime,
                                           IsDir = true
                                       });
            }
        }
    }
}
