/*
 * Makes sure the target directory exists, then asks each input item that implements
 * IPerformsFileSystemOperations to save itself there. Input items of any other type are skipped
 * without notice.
 */
using System.IO;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class SaveAllClientDataToFsWorkElement : WorkElement
    {
        private readonly string targetDirectory;

        public SaveAllClientDataToFsWorkElement(WorkElement parent,
            string directory,
            ThreadPriority? priority = null)
            : base(parent,
                "Save all client data to FS",
                priority)
        {
            targetDirectory = directory;
        }

        protected override void DoTheWork()
        {
            // Creating the directory first lets each item write into it without its own existence
            // check.
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }


            foreach (WorkElementData d in InputData)
            {
                (d as IPerformsFileSystemOperations)?.SaveToFileSystem(targetDirectory);
            }
        }
    }
}
