/*
 * Packs a directory into a zip archive, or unpacks an archive into a directory, as a
 * ProjectTreeServerLayout step. FindVector picks the direction from the enum value given to the
 * constructor: the first DomainDesignerServerLayout value packs, and any other value unpacks. Each
 * branch first checks its input path. On failure it sets UserErrorMessage using only the archive's
 * file name, then throws. On success it calls FileSystemFuncs and appends a ZipOperationLogData
 * entry to FeedbackData. ZipComment must be set before FindVector runs for it to reach the
 * archive.
 */
using System;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;
using System.IO;

namespace Project
{
    /// <summary>
    /// Упаковка каталога в архив или распаковка архива в каталог.
    /// </summary>
    public class ClientTableServerLayout : ProjectTreeServerLayout
    {
        /// <summary>
        /// Путь к файлу архива.
        /// </summary>
        private readonly string zipFilePath;

        /// <summary>
        /// Путь к каталогу.
        /// </summary>
        private readonly string zipDirPath;

        /// <summary>
        /// Направление операции.
        /// </summary>
        private readonly DomainDesignerServerLayout direction;

        /// <summary>
        /// Комментарий к архиву.
        /// </summary>
        private string zipComment;


        #region Конструкторы

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ClientTableServerLayout(ProjectTreeServerLayout nextPropStore, string syncObjectCache, string activeManager, string wrapperDisposed, DomainDesignerServerLayout firstName)
            : base(nextPropStore, syncObjectCache)
        {
            // activeManager is the archive path, wrapperDisposed is the directory and firstName is
            // the direction; the first two arguments go to the base constructor.
            zipFilePath = activeManager;
            zipDirPath = wrapperDisposed;
            direction = firstName;
        }

        #endregion

        /// <summary>
        /// Used only when packing, where it is passed to FileSystemFuncs.Zip; unpacking ignores it.
        /// </summary>
        public string ZipComment
        {
            get
            {
                return zipComment;
            }

            set
            {
                zipComment = value;
            }
        }

        protected override void FindVector()
        {
            // Only the first enum value selects packing, so a value added to the enum later would
            // fall through to unpacking.
            if (direction == DomainDesignerServerLayout.nextPropStore)
            {
                Zip();
            }
            else
            {
                UnZip();
            }
        }

        /// <summary>
        /// The archive must exist before anything else is done, so a missing file fails without the
        /// directory being touched.
        /// </summary>
        private void UnZip()
        {
            if (!File.Exists(zipFilePath))
            {
                UserErrorMessage = string.Format("Cannot find the file '{0}'.", Path.GetFileName(zipFilePath));
                throw new FileNotFoundException("There is no archive for UnZipping");
            }

            NodeSettingsServerLayout.CloseFunction(zipDirPath);

            // The directory is checked only after the CloseFunction call above, so the check sees
            // whatever state that call leaves.
            if (!Directory.Exists(zipDirPath))
            {
                UserErrorMessage = string.Format("Cannot unpack file '{0}'.", Path.GetFileName(zipFilePath));
                throw new DirectoryNotFoundException("There is no directory: " + zipDirPath);
            }

            FileSystemFuncs.UnZip(zipFilePath, zipDirPath);

            // The log entry records local time and Decompress true, and is added only after UnZip
            // returns without throwing.
            FeedbackData.Add(new ZipOperationLogData { ZipFilePath = zipFilePath, ZipDirPath = zipDirPath, ModificationTime = DateTime.Now, Decompress = true });
        }

        private void Zip()
        {
            // Only the source directory is checked; the archive path itself is not validated
            // before FileSystemFuncs.Zip is called.
            if (!Directory.Exists(zipDirPath))
            {
                UserErrorMessage = string.Format("Cannot create the archive for '{0}'.", Path.GetFileName(zipFilePath));
                throw new DirectoryNotFoundException("There is no directory: " + zipDirPath);
            }

            FileSystemFuncs.Zip(zipFilePath, zipDirPath, ZipComment);

            // Same record shape as unpacking, but with Decompress false to mark the direction.
            FeedbackData.Add(new ZipOperationLogData { ZipFilePath = zipFilePath, ZipDirPath = zipDirPath, ModificationTime = DateTime.Now, Decompress = false });
        }
    }
}
