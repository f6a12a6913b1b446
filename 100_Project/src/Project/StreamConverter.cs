/*
 * Writes queued items to a directory. Each IProjectFile saves itself there, and each
 * ProjectItemFsData deletes its file there. Input of any other type is ignored.
 */
namespace Project
{
    using System.IO;
    using System.Threading;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.ProjectLib;

    internal class StreamConverter : FileSerializer
    {
        private readonly string _fullPathOnDisk;

        public StreamConverter(FileSerializer streamPointer, string directoryPath, ThreadPriority? kind = default)
            : base(streamPointer, "Save all client data to FS", kind)
        { 
            this._fullPathOnDisk = directoryPath;
        }

        protected override void ToggleAssistant()
        {
            if (!Directory.Exists(this._fullPathOnDisk))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(this._fullPathOnDisk);
            }

            foreach (var saveData in this.InputData)
            {
                // The IProjectFile test comes first, so an item that is both kinds is saved, not
                // deleted.
                if (saveData is IProjectFile)
                {
                    (saveData as IProjectFile).SaveToFileSystem(this._fullPathOnDisk);
                }
                else if (saveData is ProjectItemFsData)
                {
                    (saveData as ProjectItemFsData).DeleteInFileSystem(this._fullPathOnDisk);
                }
            }
        }
    }
}
