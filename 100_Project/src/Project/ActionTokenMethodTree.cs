/*
 * Makes sure the target directory exists, then asks each input item that can save itself to the
 * file system to write into it. Input items without that ability are skipped.
 */
using System.IO;
using System.Threading;
using PRIRORA.NetworkTypes;

using PRIRORA.ProjectLib;

namespace Project
{
    internal class ActionTokenMethodTree : WorkElement
    {
        private readonly string targetDirectory;

        public ActionTokenMethodTree(WorkElement parent, string targetDirectory, ThreadPriority? priority = null)
          : base(parent, "Save all client data to FS", priority)
        {
            this.targetDirectory = targetDirectory;
        }

        protected override void DoTheWork()
        {
            // The directory is created before the loop, so every item writes into a folder that
            // already exists.
            if (!Directory.Exists(this.targetDirectory))
                Directory.CreateDirectory(this.targetDirectory);
            foreach (WorkElementData workElementData in this.InputData)
                (workElementData as IPerformsFileSystemOperations)?.SaveToFileSystem(this.targetDirectory);
        }
    }
}
