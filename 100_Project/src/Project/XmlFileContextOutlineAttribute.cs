/*
 * Writes input data into a target directory, creating the directory when it is missing. Items are
 * handled in input order: each one that implements IPerformsFileSystemOperations saves itself
 * there, and other items are skipped.
 */
using System.IO;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class XmlFileContextOutlineAttribute : WorkElement
    {
        private readonly string targetDirectory;
        public XmlFileContextOutlineAttribute(WorkElement parent, string directory, ThreadPriority? priority = null) : base(parent,
            "Save all client data to FS", priority)
        {
            this.targetDirectory = directory;
        }

        protected override void DoTheWork()
        {
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }
            foreach (WorkElementData data in InputData)
            {
                (data as IPerformsFileSystemOperations)?.SaveToFileSystem(targetDirectory);
            }
        }
    }
}
