/*
 * Zips a directory into an archive or unpacks an archive into a directory, with the direction
 * fixed at construction by mode. ToggleAssistant calls CheckStore when mode is childHandler and
 * OrderNode for any other value. Each path first checks its input. If the input is missing, it
 * sets a UserErrorMessage naming only the archive's file name and throws. Otherwise it calls
 * FileSystemFuncs and then appends one ZipOperationLogData record to FeedbackData, with Decompress
 * telling which direction ran.
 */
using System;
using System.IO;
using System.Linq;
using ProjectLib = PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using TalbeVik = PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    public class DeviceCollectionPaneSite : FileSerializer
    {
        private readonly string zipFilePath;
        private readonly string directoryPath;
        private readonly TextFileInfoPaneSite mode;
        /// <summary>
        /// Read only by CheckStore. It stays null unless set before the work runs.
        /// </summary>
        private string zipComment;

        public DeviceCollectionPaneSite(FileSerializer parent, string name, string zipFilePath, string directoryPath, TextFileInfoPaneSite mode) : base(parent, name, null)
    {
        this.zipFilePath = zipFilePath;
        this.directoryPath = directoryPath;
        this.mode = mode;
    }
    public string ZipComment
    {
        get
        {
            return this.zipComment;
        }
        set
        {
            this.zipComment = value;
        }
    }

    protected override void ToggleAssistant()
        {
            if (this.mode == TextFileInfoPaneSite.childHandler)
            {
                this.CheckStore();
                return;
            }

            this.OrderNode();
        }

        /// <summary>
        /// The archive must exist before anything else is touched. BitmapSet.ExtractToolbar is then
        /// called with the target directory, and if the directory still does not exist afterwards,
        /// the unpack is reported as failed.
        /// </summary>
        private void OrderNode()
        {
            if (!System.IO.File.Exists(this.zipFilePath))
            {
                base.UserErrorMessage = string.Format("Cannot find the file '{0}'.", System.IO.Path.GetFileName(this.zipFilePath));
                throw new FileNotFoundException("There is no archive for UnZipping");
            }

            BitmapSet.ExtractToolbar(this.directoryPath);
            if (!System.IO.Directory.Exists(this.directoryPath))
            {
                base.UserErrorMessage = string.Format("Cannot unpack file '{0}'.", System.IO.Path.GetFileName(this.zipFilePath));
                throw new DirectoryNotFoundException("There is no directory: " + this.directoryPath);
            }

            TalbeVik.FileSystem.FileSystemFuncs.UnZip(this.zipFilePath, this.directoryPath);
            // Added only after UnZip returns, so a throwing UnZip leaves no record.
            this.FeedbackData.Add(new ZipOperationLogData
            {
                ZipFilePath = this.zipFilePath,
                ZipDirPath = this.directoryPath,
                ModificationTime = DateTime.Now,
                Decompress = true
            });
        }

        /// <summary>
        /// Only the source directory is checked. The archive path is passed straight to Zip
        /// together with ZipComment.
        /// </summary>
        private void CheckStore()
        {
            if (!System.IO.Directory.Exists(this.directoryPath))
            {
                base.UserErrorMessage = string.Format("Cannot create the archive for '{0}'.", System.IO.Path.GetFileName(this.zipFilePath));
                throw new DirectoryNotFoundException("There is no directory: " + this.directoryPath);
            }

            TalbeVik.FileSystem.FileSystemFuncs.Zip(this.zipFilePath, this.directoryPath, this.ZipComment);
            this.FeedbackData.Add(new ZipOperationLogData
            {
                ZipFilePath = this.zipFilePath,
                ZipDirPath = this.directoryPath,
                ModificationTime = DateTime.Now,
                Decompress = false
            });
        }
    }
}
