using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.IO;
using System.Threading;

namespace Project
{
    /// <summary>
    /// WorkElement that saves all InputData that implements IPerformsFileSystemOperations (all FileCollection-based metadata objects)
    /// in an immediate context.
    /// </summary>
    internal class XmlFileCollectionGroupAttribute : WorkElement
    {
        private readonly string rootDirectory;

        /// <summary>
        /// Saves all project data in an XmlFileCollection derivative object to the specified MachineRoot
        /// directory.
        /// </summary>
        public XmlFileCollectionGroupAttribute(WorkElement parent, string rootDirectory, ThreadPriority? priority = default)
            : base(parent, "Save all client data to FS", priority)
        {
            this.rootDirectory = rootDirectory;
        }

        protected override void DoTheWork()
        {
            // Creates the root if needed so items can write below it even on the first save.
            if (!Directory.Exists(rootDirectory))
            {
                Directory.CreateDirectory(rootDirectory);
            }
            // Items that do not implement IPerformsFileSystemOperations are skipped without error.
            foreach (var data in InputData)
            {
                (data as IPerformsFileSystemOperations)?.SaveToFileSystem(rootDirectory);
            }
        }
    }
}
