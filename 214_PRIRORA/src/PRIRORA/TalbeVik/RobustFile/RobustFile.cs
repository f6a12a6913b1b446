using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.RobustFile
{
    /// <summary>
    /// Provides access to a file that is resistant to data corruption in the face of loss of power and system instability.
    /// </summary>
    /// <remarks>
    /// <para>To decrease the risk of data corruption stemming from loss of electricity or system instability, this class uses several numbered copies and moves files rather than copying.</para>
    /// <para>On a write operation, a new file is written. The files are then moved around. If power were to be lost during the operations, the not-yet-written file would not exist.</para>
    /// <para>On a read operation, the most recently written files is read. If a corrupt file is encountered, it is moved into a log directory and the next most recently written file is attempted.</para>
    /// <para>Because of the mechanisms used, there are some limitations and soft requirements:
    ///   <list type="bullet">
    ///     <item>The FileNames used for copies must remain available for re-writing.
    ///       <para>The maximum size of the file can be predicted reliably, but the actual files that will be used to store copies cannot, so these names should remain reserved by the application.</para>
    ///     </item>
    ///     <item>Reading the data should happen no more often than writing.
    ///       <para>In a crunch, reading can cause one form of corruption: the original file is moved into a log directory. The freshest data will not exist if reading happens more often than writing.</para>
    ///       <para>A probable use case where this is not the case is in loading options on application startup, which may write defaults if the file does not exist. A suggested mechanism to resolve
    ///       this is to store a state of whether the file needs default-loading in a separate file that uses RobustFile, but explicitly do not write to the original file from the constructor.</para>
    ///       <para>In this case, the constructor can check the separate state file when creating RobustFile. If the state is default-load, the data is loaded and explicitly written to disc, and the state
    ///       EXPLICITLY reset to non-default-load.</para>
    ///     </item>
    ///   </list>
    /// </para>
    /// </remarks>
    public sealed class RobustFile : RobustFileBase
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RobustFile", SourceLevels.Information);

        /// <summary>
        /// Initializes a new RobustFile for reading or writing a file.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        public RobustFile([NotNull] string fullFilePath, int maxNumCopies = 2)
            : base(traceSource, fullFilePath, maxNumCopies)
        {}

        /// <summary>
        /// Indicates whether there are any copies of the robust file.
        /// </summary>
        /// <returns>true if any copies exist, otherwise false.</returns>
        public static bool Exists([NotNull] string fullFilePath)
        {
            return new RobustFile(fullFilePath).Exists();
        }

        /// <summary>
        /// Deletes all existing file copies.
        /// </summary>
        public static void Delete([NotNull] string fullFilePath)
        {
            new RobustFile(fullFilePath).Delete();
        }

        /// <summary>
        /// Reads data from one of all the copies.
        /// </summary>
        /// <typeparam name="T">The return type of the provided <paramref name="readFile"/>.</typeparam>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="readFile">The read operation to perform on the most recently written copy. Must not be null.</param>
        /// <returns>The data from the most recently written non-corrupted copy.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="readFile"/> is null.</exception>
        /// <exception cref="FileNotFoundException">If no copies exist.</exception>
        /// <exception cref="IOException">If reading all the copies fails.</exception>
        public static T ReadData<T>([NotNull] string fullFilePath, [NotNull] Func<string, T> readFile)
            where T : class
        {
            return new RobustFile(fullFilePath).ReadData(readFile);
        }

        /// <summary>
        /// Reads data from one of all the copies.
        /// </summary>
        /// <typeparam name="T">The return type of the provided <paramref name="readData"/>.</typeparam>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="readData">The read operation to perform on the most recently written copy. Must not be null.</param>
        /// <returns>The data from the most recently written non-corrupted copy.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="readData"/> is null.</exception>
        /// <exception cref="FileNotFoundException">If no copies exist.</exception>
        /// <exception cref="IOException">If reading all the copies fails.</exception>
        public static T ReadData<T>([NotNull] string fullFilePath, [NotNull] Func<Stream, T> readData)
            where T : class
        {
            return new RobustFile(fullFilePath).ReadData(readData);
        }

        /// <summary>
        /// Rewrites the supplied file with a default number of copies kept.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="writeFile">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeFile"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, [NotNull] Action<string> writeFile)
        {
            new RobustFile(fullFilePath).WriteData(writeFile);
        }

        /// <summary>
        /// Rewrites the supplied file and updates all other copies.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        /// <param name="writeFile">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeFile"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, int maxNumCopies, [NotNull] Action<string> writeFile)
        {
            new RobustFile(fullFilePath, maxNumCopies).WriteData(writeFile);
        }

        /// <summary>
        /// Rewrites the supplied file with a default number of copies kept.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="writeData">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeData"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, [NotNull] Action<Stream> writeData)
        {
            new RobustFile(fullFilePath).WriteData(writeData);
        }

        /// <summary>
        /// Rewrites the supplied file and updates all other copies.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        /// <param name="writeData">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeData"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, int maxNumCopies, [NotNull] Action<Stream> writeData)
        {
            new RobustFile(fullFilePath, maxNumCopies).WriteData(writeData);
        }

        /// <summary>
        /// Every write goes to a new file numbered one above the current highest. Existing copies
        /// are never opened for writing, so a write interrupted by power loss leaves the older
        /// copies untouched.
        /// </summary>
        protected override void WriteDataImpl(Action<string> writeFile, Action<Stream> writeData)
        {
            if (!string.IsNullOrEmpty(Directory) && !System.IO.Directory.Exists(Directory))
                System.IO.Directory.CreateDirectory(Directory);

            var existingFileInfos = EnumerateExistingFileData();
            var nextVersion = GetNextVersionNumber(existingFileInfos);
            // For example, "C:\d\opts.xml" with existing version 4 is written to
            // "C:\d\opts_5.xml".
            var newWriteFileName = Path.Combine(Directory, $"{FileName}_{nextVersion}{FileExtension}");
            TraceSource.TraceInformation("Writing file '" + newWriteFileName + "'.");

            if (writeFile != null)
            {
                // If writeFile throws, the exception propagates before any pruning. A partly
                // written file may be left behind, and the next read tries it first.
                writeFile(newWriteFileName);
            }
            else if (writeData != null)
            {
                using var fileStream = File.Open(newWriteFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                writeData(fileStream);
            }
            else
            {
                throw new ArgumentException("An action must be provided.");
            }

            // Adding the new entry and sorting again puts it first, so pruning from the end
            // removes the oldest copies and the unnumbered base file.
            existingFileInfos.Add(new FileInfo(newWriteFileName, nextVersion));
            existingFileInfos.Sort(new FileInfoVersionComparer());

            // delete versions above max
            for (var i = existingFileInfos.Count; i > MaxNumCopies; i--)
            {
                var index = i - 1;
                try
                {
                    TraceSource.TraceInformation("Deleting old file version '" + existingFileInfos[index].FullFilePath + "'.");
                    DeleteFile(existingFileInfos[index].FullFilePath);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, $"Could not delete file '{existingFileInfos[index].FullFilePath}': {ex}");
                }
            }
        }
    }
}
