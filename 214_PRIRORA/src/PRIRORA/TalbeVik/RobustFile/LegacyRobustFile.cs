using System;
using System.Diagnostics;
using System.IO;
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
    public sealed class LegacyRobustFile : RobustFileBase
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LegacyRobustFile", SourceLevels.Information);

        /// <summary>
        /// Initializes a new RobustFile for reading or writing a file.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        public LegacyRobustFile([NotNull] string fullFilePath, int maxNumCopies = 2)
            : base(traceSource, fullFilePath, maxNumCopies)
        {}

        /// <summary>
        /// Indicates whether there are any copies of the robust file.
        /// </summary>
        /// <returns>true if any copies exist, otherwise false.</returns>
        public static bool Exists([NotNull] string fullFilePath)
        {
            return new LegacyRobustFile(fullFilePath).Exists();
        }

        /// <summary>
        /// Deletes all existing file copies.
        /// </summary>
        public static void Delete([NotNull] string fullFilePath)
        {
            new LegacyRobustFile(fullFilePath).Delete();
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
            return new LegacyRobustFile(fullFilePath).ReadData(readFile);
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
            return new LegacyRobustFile(fullFilePath).ReadData(readData);
        }

        /// <summary>
        /// Rewrites the supplied file with a default number of copies kept.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="writeData">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeData"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, [NotNull] Action<Stream> writeData)
        {
            new LegacyRobustFile(fullFilePath).WriteData(writeData);
        }

        /// <summary>
        /// Rewrites the supplied file with a specified number of copies to keep.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        /// <param name="writeData">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeData"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, int maxNumCopies, [NotNull] Action<Stream> writeData)
        {
            new LegacyRobustFile(fullFilePath, maxNumCopies).WriteData(writeData);
        }

        /// <summary>
        /// Rewrites the supplied file with a default number of copies kept.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="writeFile">The write operation to perform. Must not be null, and must NOT do any renaming.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeFile"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, [NotNull] Action<string> writeFile)
        {
            new LegacyRobustFile(fullFilePath).WriteData(writeFile);
        }

        /// <summary>
        /// Rewrites the supplied file and updates all other copies.
        /// </summary>
        /// <param name="fullFilePath">The name and path of the file. Must not be null and must have a FileName.</param>
        /// <param name="maxNumCopies">The number of copies to keep.</param>
        /// <param name="writeFile">The write operation to perform. Must not be null, and must NOT do any renaming.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeFile"/> is null.</exception>
        public static void WriteData([NotNull] string fullFilePath, int maxNumCopies, [NotNull] Action<string> writeFile)
        {
            new LegacyRobustFile(fullFilePath, maxNumCopies).WriteData(writeFile);
        }

        /// <summary>
        /// The live data always stays at FullFilePath. Before each rewrite, the previous base file
        /// is renamed to the next numbered version, so the numbered files keep older data.
        /// </summary>
        protected override void WriteDataImpl(Action<string> writeFile, Action<Stream> writeData)
        {
            if (!string.IsNullOrEmpty(Directory) && !System.IO.Directory.Exists(Directory))
                System.IO.Directory.CreateDirectory(Directory);

            var existingFileInfos = EnumerateExistingFileData();
            // After sorting, a non-numbered entry at index 0 means there are no numbered copies at
            // all, and the only entries are the base file or unparsable matches. Once any numbered
            // copy exists, this is false, so the base file is not renamed and is overwritten in
            // place.
            var fileAlreadyWritten = existingFileInfos.Count > 0 && !IsAdornedFileName(existingFileInfos[0].FullFilePath, FileName);

            if (fileAlreadyWritten)
            {
                var nextVersion = GetNextVersionNumber(existingFileInfos);
                var newPreviousVersionFileName = Path.Combine(Directory, $"{FileName}_{nextVersion}{FileExtension}");
                TraceSource.TraceInformation($"Moving file '{FullFilePath}' to '{newPreviousVersionFileName}'.");
                // The rename happens before the new write, so at no point is the previous data
                // overwritten in place.
                MoveFile(FullFilePath, newPreviousVersionFileName);
                existingFileInfos.Add(new FileInfo(newPreviousVersionFileName, nextVersion));
                existingFileInfos.Sort(new FileInfoVersionComparer());
            }

            TraceSource.TraceInformation("Writing file '" + FullFilePath + "'.");
            if (writeFile != null)
            {
                // The callback must write to this exact path, because the version bookkeeping
                // assumes the data ends up there.
                writeFile(FullFilePath);
            }
            else if (writeData != null)
            {
                using var fileStream = File.Open(FullFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                writeData(fileStream);
            }
            else
            {
                throw new ArgumentException("An Action must be provided.");
            }

            // When the base file already existed, it was renamed, and the file just written is not
            // added to the list. Pruning therefore counts only the entries enumerated before the
            // write plus the renamed copy.
            if (!fileAlreadyWritten)
            {
                existingFileInfos.Add(new FileInfo(FullFilePath));
                existingFileInfos.Sort(new FileInfoVersionComparer());
            }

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
