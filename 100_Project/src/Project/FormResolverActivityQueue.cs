/*
 * Copies the local maps directory into the project server's background store and, when the store
 * then reports a last saved directory, records that directory as a file modification in the
 * feedback data.
 */
namespace Project
{
    using System.IO;

    using PRIRORA.UtilsLib;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// The save process extension.
    /// </summary>
    internal class FormResolverActivityQueue : WorkElement
    {
        /// <summary>
        /// The local maps dir.
        /// </summary>
        private readonly string localMapsDirPath;

        /// <inheritdoc />
        public FormResolverActivityQueue(WorkElement parentForErrorAndInfo, string description, string localMapsDirPath)
            : base(parentForErrorAndInfo, description)
        {
            this.localMapsDirPath = localMapsDirPath;
        }

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Copy ourselves local
            Singleton<Project>.Instance.Server.Background.CopyToBackground(this.localMapsDirPath);
            // The path logged is the directory reported after the copy, not the source path held
            // by this element.
            DirectoryInfo lastDir = Singleton<Project>.Instance.Server.Background.GetLastSavedDir();
            // A null result adds no feedback entry and raises no error.
            if (lastDir != null)
            {
                this.FeedbackData.Add(new FileModificationLogData { ModificationType = FileModificationType.CopyToBackgroundDir, FsPath = lastDir.FullName, ModificationTime = lastDir.LastWriteTime, IsDir = true });
            }
        }
    }
}
