/*
 * Copies the data at the given source path into the server's background store. If the background
 * then reports a last saved directory, that directory is recorded as a directory-level
 * file-modification feedback entry.
 */
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    class ActivityAttributeConditionSet : WorkElement
    {
        private readonly string m_sSourcePath;

        public ActivityAttributeConditionSet(WorkElement i_oParent, string i_sDescription, string i_sSourcePath)
            : base(i_oParent, i_sDescription)
        {
            m_sSourcePath = i_sSourcePath;
        }

        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(m_sSourcePath);

            DirectoryInfo oDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // GetLastSavedDir can return null. In that case the copy still happened, but no
            // feedback entry is added for it.
            if (oDir != null)
            {
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = FileModificationType.CopyToBackgroundDir, 
                    FsPath = oDir.FullName, 
                    ModificationTime = oDir.LastWriteTime,
                    IsDir=true
                });
            }
        }
    }
}
