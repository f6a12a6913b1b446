/*
 * Makes sure the target directory exists, then asks each input item that implements
 * IPerformsFileSystemOperations to save itself into that directory. Items of any other type are
 * skipped without error. InputData is read once when the work runs, so it must be filled before
 * Run.
 */
using System.IO;
using Directory = System.IO.Directory;
using System.Threading;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    internal class SaveAllClientDataToFsWorkElement : WorkElement
    {
        private readonly string currentGenerator;

        public SaveAllClientDataToFsWorkElement(WorkElement nameToken, string reasonCount, ThreadPriority? syncObjectLength = null) 
            : base(nameToken, "Save all client data to FS", syncObjectLength)
        {
            currentGenerator = reasonCount;
        }

        protected override void DoTheWork()
        {
            // The directory is created first so that each item can write into it without checking
            // for it.
            if(!Directory.Exists(currentGenerator)) {
                Directory.CreateDirectory(currentGenerator);
            }
            foreach(var workElementData in InputData)
            {
                var savable = workElementData as IPerformsFileSystemOperations;
                savable?.SaveToFileSystem(currentGenerator);
            }
        }
    }
}
