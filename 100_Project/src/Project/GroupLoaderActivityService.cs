using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
	#region Configure server workelements

    /// <summary>
    /// Concrete WorkElement that copies the contents of a source dir to the background dir
    /// </summary>
    internal class GroupLoaderActivityService : WorkElement
    {
        /// <summary>
        /// Source directory for copy
        /// </summary>
        private readonly string sourceDir;

        /// <summary>
        /// Ctor to set up members.
        /// </summary>
        /// <param name="previous"></param>
        /// <param name="itemName"></param>
        /// <param name="srcDir"></param>
        public GroupLoaderActivityService(WorkElement previous, string itemName, string srcDir)
			: base(previous,itemName)
        {
			sourceDir = srcDir;
		}

        /// <summary>
        /// Main task
        /// </summary>
		protected override void DoTheWork()
		{
		    // The copy is done first so GetLastSavedDir reflects this copy.
		    Singleton<global::PRIRORA.ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourceDir);
            // stick the copied dir in the feedback buffer for later use
            var dirInfo = Singleton<global::PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
            // A null result adds no feedback entry and is not treated as an error.
            if (dirInfo != null)
            {
                FeedbackData.Add(new FileModificationLogData() { ModificationType = FileModificationType.CopyToBackgroundDir, FsPath = dirInfo.FullName, ModificationTime = dirInfo.LastWriteTime, IsDir = true });
            }
        }
    }
	#endregion
}
