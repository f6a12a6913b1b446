/*
 * Zips a directory into an archive or unzips an archive into a directory, as a job node attached
 * to a root MenuItemQueueRegistryTree. The overridden UncheckReference chooses the direction from
 * the mode given at construction. Both paths check the file system first, and on a failed check
 * they set UserErrorMessage to a short message naming only the archive file before throwing. After
 * a successful Zip or UnZip they append a ZipOperationLogData entry to FeedbackData.
 */
using System;
using System.IO;

using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class MemoryStackRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly String _dirLocation;
        private readonly String _dirName;
        private readonly ServerEventArgsRegistryTree _zipMode;
        /// <summary>
        /// Passed only to Zip, so it has no effect when extracting; null unless set.
        /// </summary>
        private String _zipComment = null;

        /// <summary>
        /// The label argument is kept as the archive file path, and the base receives null as its
        /// third argument.
        /// </summary>
        public MemoryStackRegistryTree(MenuItemQueueRegistryTree root, String jobId, String label, String dirName, ServerEventArgsRegistryTree zipMode)
            : base(root, jobId, null)
        {
            _dirLocation = label;
            _dirName = dirName;
            _zipMode = zipMode;
        }

        public String ZipComment
        {
            get { return _zipComment; }
            set { _zipComment = value; }
        }

        protected override void UncheckReference()
        {
            // Only Compress zips; Decompress and any undefined value fall to extraction.
            switch (_zipMode)
            {
                case ServerEventArgsRegistryTree.Compress:
                    ProcessDevice();
                    break;
                default:
                    QuoteNode();
                    break;
            }
        }

        private void QuoteNode()
        {
            // A missing archive stops extraction before the target directory is touched.
            if (!File.Exists(_dirLocation))
            {
                UserErrorMessage = String.Format("Cannot find the file '{0}'.", Path.GetFileName(_dirLocation));
                throw new FileNotFoundException("There is no archive for UnZipping");
            }

            DockingPaneTokenRegistryTree.AllocateCommand(_dirName);

            // The existence check comes after AllocateCommand, so it sees the directory as that
            // call leaves it.
            if (!Directory.Exists(_dirName))
            {
                UserErrorMessage = String.Format("Cannot unpack file '{0}'.", Path.GetFileName(_dirLocation));
                throw new DirectoryNotFoundException("There is no directory: " + _dirName);
            }

            FileSystemFuncs.UnZip(_dirLocation, _dirName);

            // Decompress = true marks extraction; the time is local, not UTC.
            FeedbackData.Add(new ZipOperationLogData { ZipFilePath = _dirLocation, ZipDirPath = _dirName, ModificationTime = DateTime.Now, Decompress = true });
        }

        private void ProcessDevice()
        {
            // Zipping needs the source directory; the archive path itself is not checked.
            if (!Directory.Exists(_dirName))
            {
                UserErrorMessage = String.Format("Cannot create the archive for '{0}'.", Path.GetFileName(_dirLocation));
                throw new DirectoryNotFoundException("There is no directory: " + _dirName);
            }

            FileSystemFuncs.Zip(_dirLocation, _dirName, _zipComment);

            // Decompress = false marks this entry as compression.
            FeedbackData.Add(new ZipOperationLogData { ZipFilePath = _dirLocation, ZipDirPath = _dirName, ModificationTime = DateTime.Now, Decompress = false });
        }
    }
}
