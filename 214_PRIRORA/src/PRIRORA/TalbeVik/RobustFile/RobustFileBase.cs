using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace PRIRORA.TalbeVik.RobustFile
{
    // For writing, we do a saturating check how many copies already exist, and move the "new" data file to a copy. Then clean up all older copies (including the .bak file).
    // For reading, we check which file numbers exist, and open the highest number. If it's corrupt, we rename it into the log directory, and try the next highest number.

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
    public abstract class RobustFileBase
    {
        /// <summary>
        /// Identifies one copy on disk: its full path and the number parsed from its "_N" suffix,
        /// or null for the unnumbered base file.
        /// </summary>
        [DebuggerDisplay("FullFilePath = {FullFilePath}, Version = {VersionNumber}")]
        protected readonly struct FileInfo : IEquatable<FileInfo>
        {
            public FileInfo([NotNull] string fullFilePath, int? versionNumber = null)
            {
                FullFilePath = fullFilePath;
                VersionNumber = versionNumber;
            }

            [NotNull]
            public string FullFilePath { get; }
            public int? VersionNumber { get; }

            public override bool Equals(object obj)
            {
                if (!(obj is FileInfo))
                    return false;

                var info = (FileInfo) obj;

                return Equals(info);
            }

            public bool Equals(FileInfo other)
            {
                // Path comparison is ordinal and case-sensitive, so two spellings of the same path
                // on a case-insensitive file system count as different entries.
                return FullFilePath.Equals(other.FullFilePath, StringComparison.Ordinal) && (VersionNumber.Equals(other.VersionNumber));
            }

            public override int GetHashCode()
            {
                int hash = 27;

                // Combines both fields so that entries equal under Equals always hash alike.
                hash = 13*hash + FullFilePath.GetHashCode();
                hash = 13*hash + VersionNumber.GetHashCode();

                return hash;
            }

            public static bool operator ==(FileInfo left, FileInfo right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(FileInfo left, FileInfo right)
            {
                return !(left == right);
            }
        }


        private readonly SeverityTraceSource traceSource;
        [NotNull] private readonly string fullFilePath;
        private readonly int maxNumCopies;

        private readonly string directory;
        private readonly string fileName;
        private readonly string fileExtension;
        /// <summary>
        /// The file-system operations are held as delegates and always call through them, so every
        /// member shares one set of IO entry points.
        /// </summary>
        private readonly Func<string, string, IEnumerable<string>> enumerateFiles;
        private readonly Action<string> deleteFile;
        private readonly Action<string, string> moveFile;

        protected abstract void WriteDataImpl(Action<string> writeFile, Action<Stream> writeData);

        protected RobustFileBase(SeverityTraceSource severityTraceSource, [NotNull] string fullFilePath, int maxNumCopies)
        {
            traceSource = severityTraceSource;
            this.fullFilePath = fullFilePath;
            // At least one copy must survive the pruning that follows each write.
            if (maxNumCopies < 1) throw new ArgumentException("Invalid number of copies.", nameof(maxNumCopies));
            this.maxNumCopies = maxNumCopies;
            directory = Path.GetDirectoryName(fullFilePath);
            // A bare name such as "opts.xml" has an empty directory part, so files resolve against
            // the current working directory as it is at construction time.
            if (string.IsNullOrEmpty(Directory))
                directory = Environment.CurrentDirectory;
            fileName = Path.GetFileNameWithoutExtension(fullFilePath);
            // A path ending in a separator, or holding only an extension, has no base name, and
            // copies could not be named "name_N.ext".
            if (string.IsNullOrEmpty(FileName))
                throw new ArgumentException("A file name must be provided.", nameof(fullFilePath));
            fileExtension = Path.GetExtension(fullFilePath);
            enumerateFiles = System.IO.Directory.EnumerateFiles;
            deleteFile = File.Delete;
            moveFile = File.Move;
        }

        protected SeverityTraceSource TraceSource { get { return traceSource; } }
        protected string FullFilePath { get { return fullFilePath; } }
        protected int MaxNumCopies { get { return maxNumCopies; } }

        protected string Directory { get { return directory; } }
        protected string FileName { get { return fileName; } }
        protected string FileExtension { get { return fileExtension; } }
        protected Func<string, string, IEnumerable<string>> EnumerateFiles { get { return enumerateFiles; } }
        protected Action<string> DeleteFile { get { return deleteFile; } }
        protected Action<string, string> MoveFile { get { return moveFile; } }

        /// <summary>
        /// Indicates whether there are any copies of the robust file.
        /// </summary>
        /// <returns>true if any copies exist, otherwise false.</returns>
        public bool Exists()
        {
            // Swallow any kind of problem accessing the file system. We don't know for sure that the file doesn't exist, but we know for sure that we don't have access so we're going to pretend it doesn't.
            try
            {
                // Counts both numbered copies and the unnumbered base file.
                return EnumerateExistingFileData().Count > 0;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, $"Failed to enumerate directories: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Deletes all existing file copies.
        /// </summary>
        public void Delete()
        {
            // An IO failure part way through leaves the remaining copies in place.
            foreach (var fileInfo in EnumerateExistingFileData())
                DeleteFile(fileInfo.FullFilePath);
        }

        /// <summary>
        /// Reads data from one of all the copies.
        /// </summary>
        /// <typeparam name="T">The return type of the provided <paramref name="readFile"/>.</typeparam>
        /// <param name="readFile">The read operation to perform on the most recently written copy. Must not be null.</param>
        /// <returns>The data from the most recently written non-corrupted copy.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="readFile"/> is null.</exception>
        /// <exception cref="FileNotFoundException">If no copies exist.</exception>
        /// <exception cref="IOException">If reading all the copies fails.</exception>
        public T ReadData<T>([NotNull] Func<string, T> readFile) where T : class
        {
            if (readFile == null) throw new ArgumentNullException(nameof(readFile));
            return ReadDataImpl(readFile, null);
        }

        /// <summary>
        /// Reads data from one of all the copies.
        /// </summary>
        /// <typeparam name="T">The return type of the provided <paramref name="readData"/>.</typeparam>
        /// <param name="readData">The read operation to perform on the most recently written copy. Must not be null.</param>
        /// <returns>The data from the most recently written non-corrupted copy.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="readData"/> is null.</exception>
        /// <exception cref="FileNotFoundException">If no copies exist.</exception>
        /// <exception cref="IOException">If reading all the copies fails.</exception>
        public T ReadData<T>([NotNull] Func<Stream, T> readData) where T : class
        {
            if (readData == null) throw new ArgumentNullException(nameof(readData));
            return ReadDataImpl(null, readData);
        }

        /// <summary>
        /// Exactly one of the two delegates is expected to be non-null. Candidates are tried from
        /// newest to oldest, with the unnumbered file last, and reading stops at the first non-null
        /// result.
        /// </summary>
        private T ReadDataImpl<T>(Func<string, T> readFile, Func<Stream, T> readData) where T : class
        {
            var existingFileInfos = EnumerateExistingFileData();
            if (existingFileInfos.Count == 0)
                throw new FileNotFoundException("Cannot find robust file.", FullFilePath);

            var page = default(T);
            foreach (var fileInfo in existingFileInfos)
            {
                try
                {
                    TraceSource.TraceInformation("Reading file '" + fileInfo.FullFilePath + "'.");
                    if (readFile != null)
                    {
                        page = readFile(fileInfo.FullFilePath);
                    }
                    else if (readData != null)
                    {
                        // FileShare.Read lets other readers open the file, but writers are shut
                        // out while readData runs.
                        using (var fileStream = File.Open(fileInfo.FullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            page = readData(fileStream);
                    }
                    else
                    {
                        throw new ArgumentException("A function must be provided.");
                    }

                    // A null result counts as corruption, so this copy is moved aside and the next
                    // older one is tried.
                    if (page == null)
                        throw new DataInvalidException("Data is missing.");
                }
                catch (Exception ex)
                {
                    // This is how we determine corruption.
                    if (ex is FileCorruptException || ex is DataInvalidException || ex is XmlException || ex is SerializationException)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, $"File '{fileInfo.FullFilePath}' read failed: {ex}");
                        RemoveCorruptFile(fileInfo);
                        page = null;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (page != null)
                    break;
            }

            // Every candidate was judged corrupt and has been moved aside, or at least an attempt
            // was made.
            if (page == null)
                throw new IOException("Cannot find valid data for robust file '" + FullFilePath + "'");

            return page;
        }

        /// <summary>
        /// Rewrites the supplied file and updates all other copies.
        /// </summary>
        /// <param name="writeFile">The write operation to perform. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeFile"/> is null.</exception>
        public void WriteData([NotNull] Action<string> writeFile)
        {
            if (writeFile == null) throw new ArgumentNullException(nameof(writeFile));
            WriteDataImpl(writeFile, null);
        }

        /// <summary>
        /// Rewrites the supplied file and updates all other copies.
        /// </summary>
        /// <param name="writeData">The write operation to perform on the newly written copy. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="writeData"/> is null.</exception>
        public void WriteData([NotNull] Action<Stream> writeData)
        {
            if (writeData == null) throw new ArgumentNullException(nameof(writeData));
            WriteDataImpl(null, writeData);
        }

        protected List<FileInfo> EnumerateExistingFileData()
        {
            var fileInfos = new List<FileInfo>();
            // The wildcard can also match names whose suffix is not a number, such as
            // "name_old.ext". These get a null version and sort alongside the base file.
            fileInfos.AddRange(EnumerateFiles(Directory, FileName + "_*" + FileExtension).ToList().Select(CreateFileInfo));
            // This exact-name pattern yields at most the base file itself.
            fileInfos.AddRange(EnumerateFiles(Directory, FileName + FileExtension).ToList().Select(_ => new FileInfo(_, null)));

            // After sorting, the highest version comes first and null versions come last.
            fileInfos.Sort(new FileInfoVersionComparer());
            return fileInfos;
        }

        private static int? ParseVersionNumber(string fullFilePath, string unadornedFileName)
        {
            var fileName = Path.GetFileNameWithoutExtension(fullFilePath);
            if (string.IsNullOrEmpty(fileName))
                return null;

            // StartsWith here uses the current culture, whereas FileInfo.Equals compares
            // ordinally.
            if (!fileName.StartsWith(unadornedFileName))
                return null;

            fileName = fileName.Substring(unadornedFileName.Length);
            if (!fileName.StartsWith("_"))
                return null;

            fileName = fileName.Substring(1);
            // The suffix must parse as an int. For example "opts_12" gives 12, while "opts_x" and
            // "opts_" give null.
            if (int.TryParse(fileName, out var fileNumber))
                return fileNumber;

            return null;
        }

        protected static bool IsAdornedFileName(string fullFilePath, string unadornedFileName)
        {
            var num = ParseVersionNumber(fullFilePath, unadornedFileName);

            return num != null;
        }

        /// <summary>
        /// The result is one past the largest version present, or 1 when there are none. For
        /// example, versions {3, 7, null} give 8.
        /// </summary>
        protected static int GetNextVersionNumber([NotNull] IReadOnlyList<FileInfo> fileInfos)
        {
            var max = default(int?);
            foreach (var fileInfo in fileInfos)
            {
                var num = fileInfo.VersionNumber;
                if (num != null)
                    max = max == null ? fileInfo.VersionNumber : Math.Max(max.Value, num.Value);
            }

            // When max is null, the sum is null and the ?? falls back to 1. A version of
            // int.MaxValue would wrap to a negative number.
            return (max + 1) ?? 1;
        }

        protected void RemoveCorruptFile(FileInfo corruptFileInfo)
        {
            TraceSource.TraceEvent(TraceEventType.Warning, "Removing corrupt file '" + corruptFileInfo.FullFilePath + "'");
            try
            {
                // A timestamp with one-second resolution. Two corrupt copies of the same name and
                // number moved within the same second produce the same target name, and the second
                // move fails.
                var newFileNameDateTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
                var newFileName = $"{newFileNameDateTime}_Corrupted_{FileName}";
                if (corruptFileInfo.VersionNumber != null)
                    newFileName += $"_{corruptFileInfo.VersionNumber}";

                // For example, "opts_3.xml" becomes
                // "2020_01_02_03_04_05_Corrupted_opts_3.xml.log".
                newFileName = newFileName + FileExtension + ".log";

                MoveFile(corruptFileInfo.FullFilePath, Path.Combine(SystemFilePaths.CurrentLogFileDir, newFileName));
            }
            catch (Exception ex)
            {
                // A failed move is only logged. The corrupt copy stays in place and will be tried
                // again on the next read.
                TraceSource.TraceEvent(TraceEventType.Error, $"Cannot remove corrupt file '{corruptFileInfo.FullFilePath}': {ex}");
            }
        }

        /// <summary>
        /// Sorts newest first: higher versions before lower ones, and null versions at the end.
        /// </summary>
        protected class FileInfoVersionComparer : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.VersionNumber == null)
                    return y.VersionNumber == null ? 0 : -1;
                if (y.VersionNumber == null)
                    return x.VersionNumber == null ? 0 : 1;

                if (x.VersionNumber.Value > y.VersionNumber.Value)
                    return -1;
                if (x.VersionNumber.Value < y.VersionNumber.Value)
                    return 1;

                return 0;
            }
        }

        private FileInfo CreateFileInfo(string filePath)
        {
            return new FileInfo(filePath, ParseVersionNumber(filePath, FileName));
        }
    }
}
