using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.IO;

namespace Project {
    /// <summary>
    /// WorkElement to copy saved data into the background directory.
    /// </summary>
    internal class TextFileCollectionEditorSerializer : WorkElement {
        #region Private Fields

        private readonly string sourcePath;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent WorkElement</param>
        /// <param name="description">displayed description of this WorkElement</param>
        /// <param name="path">path of the data to copy</param>
        public TextFileCollectionEditorSerializer(WorkElement parent, string description, string path) : base(parent, description) {
            sourcePath = path;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Override of WorkElement.DoTheWork
        /// </summary>
        protected override void DoTheWork() {
            // The copy runs before the last saved directory is read, so the log records the
            // directory that was just written.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourcePath);

            DirectoryInfo lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // When there is no last saved directory, no log entry is added and no error is raised.
            if (lastSavedDir != null) {
                FeedbackData.Add(new FileModificationLogData {
                    ModificationType = FileModificationType.CopyToBackgroundDir,
                    FsPath = lastSavedDir.FullName,
                    ModificationTime = lastSavedDir.LastWriteTime,
                    IsDir = true
                });
            }
        }

        #endregion Protected Methods

    } // end class
} // end namespace
