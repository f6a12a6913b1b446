/*
 * Compresses a directory into an archive or extracts an archive into a directory, as chosen by the
 * mode given at construction. Each branch first checks that its source exists, and if not it sets
 * a user-facing message and throws. It then calls FileSystemFuncs and appends a
 * ZipOperationLogData record stamped with the current time to the feedback.
 */
using System;
using System.IO;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PRIRORA.ProjectLib
{
    public class ZipWorkElement : WorkElement
    {
        private readonly string zipFilePath;
        private readonly string directoryPath;
        private readonly ZipMode mode;
        /// <summary>
        /// Optional comment written into the archive when compressing; it must be set before Run
        /// and is not used when extracting.
        /// </summary>
        private string zipComment;

        public ZipWorkElement(WorkElement parentElement, string description, string zipFilePath, string directoryPath, ZipMode mode)
            : base(parentElement, description)
        {
            this.zipFilePath = zipFilePath;
            this.directoryPath = directoryPath;
            this.mode = mode;
        }

        public string ZipComment
        {
            get => zipComment;
            set => zipComment = value;
        }
        
        protected override void DoTheWork()
        {
            // Any mode other than Compress unzips.
            if (mode == ZipMode.Compress)
            {
                CreateZip();
            }
            else
            {
                ExtractZip();
            }
        }

        private void ExtractZip()
        {
            // A missing archive stops the work before the target directory is cleaned or touched.
            if (!File.Exists(zipFilePath))
            {
                UserErrorMessage = $"Cannot find the file '{Path.GetFileName(zipFilePath)}'.";
                throw new FileNotFoundException("There is no archive for UnZipping");
            }

            // Empty the temp directory.
            Server.CleanTempDir(directoryPath);

            // Checked after the clean call, so the test reflects whatever that call left in place.
            if (!Directory.Exists(directoryPath))
            {
                UserErrorMessage = $"Cannot unpack file '{Path.GetFileName(zipFilePath)}'.";
                throw new DirectoryNotFoundException("There is no directory: " + directoryPath);
            }

            FileSystemFuncs.UnZip(zipFilePath, directoryPath);

            // Decompress = true marks this record as an extraction, while CreateZip logs false.
            FeedbackData.Add(new ZipOperationLogData
            {
                ZipFilePath = zipFilePath,
                ZipDirPath = directoryPath,
                ModificationTime = DateTime.Now,
                Decompress = true
            });
        }

        private void CreateZip()
        {
            // Compression needs only the source directory, and an archive already at zipFilePath
            // is not checked here.
            if (!Directory.Exists(directoryPath))
            {
                UserErrorMessage = $"Cannot create the archive for '{Path.GetFileName(zipFilePath)}'.";
                throw new DirectoryNotFoundException("There is no directory: " + directoryPath);
            }

            FileSystemFuncs.Zip(zipFilePath, directoryPath, ZipComment);

            FeedbackData.Add(new ZipOperationLogData
                             {
                                 ZipFilePath = zipFilePath,
                                 ZipDirPath = directoryPath,
                                 ModificationTime = DateTime.Now,
                                 Decompress = false
                             });
        }
    }
}
