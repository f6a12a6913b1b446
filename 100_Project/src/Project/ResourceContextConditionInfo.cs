namespace Project
{
    using System.IO;

    using System.Threading;

    using PRIRORA.ProjectLib;

    using PRIRORA.NetworkTypes;

    using PRIRORA.UtilsLib;

    #region ResourceContextConditionInfo

    /// <summary>
    /// This task saves all of its input data to the specified directory.
    /// </summary>

    internal class ResourceContextConditionInfo : WorkElement
    {
        public ResourceContextConditionInfo(WorkElement parent, string directory, ThreadPriority? priority = null)
            : base(parent, "Save all client data to FS", priority)
        {
            this.directory = directory;
        }

        private readonly string directory;

        /// <summary>
        /// Both the input list and the target directory are shared by every client, so each item
        /// writes into its own place beneath the directory.
        /// </summary>
        protected override void DoTheWork()
        {
            // Create the directory structure
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Save each input item that supports file system operations
            foreach (var di in InputData)
            {
                (di as IPerformsFileSystemOperations)?.SaveToFileSystem(directory);
            }
        }
    }
    #endregion
}
