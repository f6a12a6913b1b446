/*
 * Runs one archive step in an aspect collection: UpdatePath, overriding IconStream, picks packing
 * or unpacking from the operation fixed at construction. Each branch first checks that its input
 * exists and, if not, sets UserErrorMessage and throws. Otherwise it calls FileSystemFuncs and
 * appends a ZipOperationLogData entry to FeedbackData. ZipComment is read only when packing, so it
 * must be set before the step runs.
 */
using System;
using System.IO;


using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    /// <summary>
    /// Аспект управлaтющий zip операцией.
    /// </summary>
    public class ControlStackAspectToken : IconStream
    {
        private readonly string zipFilePath;
        private readonly string dirPath;
        /// <summary>
        /// The only mutable field, because ZipComment can still be changed after construction.
        /// </summary>
        private string zipComment;
        private readonly ConnectionInfo operation;


        /// <summary>
        /// Конструктор, создающий экземпляр.
        /// </summary>
        /// <param name="parent">коллекция аспектов.</param>
        /// <param name="description">Описание операции.</param> 
        /// <param name="zipFilePath">Имя распаковывающегося файла.</param> 
        /// <param name="dirPath">Имя папки где будет сформирован архив.</param> 
        /// <param name="operation">Тип операции распаковка/запаковка.</param> 
        public ControlStackAspectToken(IconStream parent, string description, string zipFilePath, string dirPath, ConnectionInfo operation) 
            : base(parent, description)
        {
            this.zipFilePath = zipFilePath;
            this.dirPath = dirPath;
            this.operation = operation;
        }
        /// <summary>
        /// Комментарий для сохранения в архиве.
        /// </summary>
        public string ZipComment { get => zipComment; set => zipComment = value; }
        // Обобщенный метод выполнения работы
        protected override void UpdatePath()
        {
            
            // Any value other than Zip, UnZip included, goes to the unpacking branch.
            if(operation==ConnectionInfo.Zip)
            {
                DoZip();              
            }
            else
            {
                DoUnZip();
            }
        }

        private void DoUnZip()
        {
            // The user message names only the archive's file name, while the thrown exception
            // carries the technical text.
            if (!File.Exists(zipFilePath))
            {
                //кинуть сообщения об ошибке
                UserErrorMessage = $"Cannot find the file '{Path.GetFileName(zipFilePath)}'.";

                throw new FileNotFoundException("There is no archive for UnZipping");
            }

            StoreEventArgs.ExtractToolbar(dirPath);

            // The check comes after the ExtractToolbar call on dirPath, so it sees whatever that
            // call leaves behind.
            if (!Directory.Exists(dirPath))
            {
                //кинуть сообщения об ошибке 
                UserErrorMessage = $"Cannot unpack file '{Path.GetFileName(zipFilePath)}'.";

                throw new DirectoryNotFoundException(@"There is no directory: " + dirPath);
            }

            FileSystemFuncs.UnZip(zipFilePath, dirPath);
            // The entry is added only after UnZip returns; if UnZip throws, FeedbackData is left
            // unchanged.
            FeedbackData.Add(new ZipOperationLogData()
            {
                ZipFilePath = zipFilePath,
                ZipDirPath = dirPath,
                ModificationTime = DateTime.Now,
                Decompress = true
            });
        }
        private void DoZip()
        {
            // Packing needs an existing source directory; the archive path itself is not checked
            // first.
            if (!Directory.Exists(dirPath))
            {
                //кинуть сообщения об ошибке 
                UserErrorMessage = $"Cannot create the archive for '{Path.GetFileName(zipFilePath)}'.";

                throw new DirectoryNotFoundException(@"There is no directory: " + dirPath);
            }

            // ZipComment is passed as it stands and is null if it was never assigned.
            FileSystemFuncs.Zip(zipFilePath, dirPath, ZipComment);

            // Decompress false marks this entry as packing, the opposite of the unpacking entry.
            FeedbackData.Add(new ZipOperationLogData()
            {
                ZipFilePath = zipFilePath,
                ZipDirPath = dirPath,
                ModificationTime = DateTime.Now,
                Decompress = false
            });
        }
    }
}
