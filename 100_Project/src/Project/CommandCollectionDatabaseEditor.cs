/*
 * Copies the data at the given path into the background directory. It then asks the background for
 * its last saved directory and, when one is returned, adds a CopyToBackgroundDir feedback entry
 * with that directory's full path and last write time.
 */
using System.IO;

using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// This class supports work when copying project data to the background directory.
    /// </summary>
    class CommandCollectionDatabaseEditor : WorkElement
    {
        /*
         * Constructors
         */
        public CommandCollectionDatabaseEditor(WorkElement parent, string description, string loadFilePath)
            : base(parent, description)
        {
            this.sourcePath = loadFilePath;
        }

        /*
         * Overriden members
         */
        protected override void DoTheWork()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourcePath);
            
            DirectoryInfo bgDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            // GetLastSavedDir may return null; then the copy still happened but no feedback entry
            // is recorded.
            if (bgDir != null)
            {
                FeedbackData.Add(new FileModificationLogData()
                    {
                        ModificationType = FileModificationType.CopyToBackgroundDir,
                        FsPath = bgDir.FullName,
                        ModificationTime = bgDir.LastWriteTime,
                        IsDir = true
                    });
            }
        }

        /*
         * Inaccessible members
         */

        private readonly string sourcePath;
    }
}
