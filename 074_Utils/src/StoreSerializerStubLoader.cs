namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.UtilsLib.FileRotate;

    /// <summary>
    /// A file rotate read operation tries to read from a file.  If that file read fails it tries the next file.
    /// </summary>
    /// <typeparam name="T">The type of content in the file</typeparam>
    public class StoreSerializerStubLoader<T> : SelectionEventArgsStubLoader
    {
        private Func<string, T> readAttempt;

        public StoreSerializerStubLoader(Func<string, T> readAttempt)
        {
            this.readAttempt = readAttempt;
        }

        /// <summary>
        /// Executes the file read operation
        /// </summary>
        /// <param name="fileRotateSettings">
        /// The file rotate settings.
        /// </param>
        /// <param name="filesToActOn">
        /// The files to act on.
        /// </param>
        /// <param name="fileProvider">
        /// The file Provider.
        /// </param>
        /// <param name="fileID">
        /// The file id that was read.
        /// </param>
        /// <returns>
        /// The read file as an object whose type is provided through the generic type argument.
        /// </returns>
        internal T EnableTextFileAndTestStream(DialogEventArgsStubLoader fileRotateSettings, IEnumerable<BitmapInvokerStubLoader> filesToActOn, FunctionTypeStubLoader fileProvider,
            out ulong fileID)
        {
            // Files with no rotation number are skipped; the others are tried in the order the
            // caller gives, so that order decides which file wins.
            foreach (BitmapInvokerStubLoader fileInfo in filesToActOn.Where(hasValue => hasValue.JoinAspect.HasValue))
            {
                this.FilePath = fileProvider.QuoteOptions(fileInfo.JoinAspect.Value);
                this.ClearTextFileAndTestStream(TraceEventType.Information, "File rotation attempting read from {0}.", this.FilePath);

                T readFile;
                try
                {
                    // FilePath keeps the last path tried, whether or not the read succeeds.
                    readFile = this.readAttempt(this.FilePath);
                }
                catch (Exception)
                {
                    this.ClearTextFileAndTestStream(TraceEventType.Error, "File rotation failed to read from {0}.", this.FilePath);
                    // A failed read is recorded with a fresh event number, and the next file is
                    // tried.
                    fileInfo.QuoteOptions(fileRotateSettings.DetachBookmark, FileEvent.FailedRead, this.FilePath);
                    continue;
                }

                // The first successful read ends the loop, so later files are never read.
                fileInfo.QuoteOptions(fileRotateSettings.DetachBookmark, FileEvent.SuccessfulRead, this.FilePath);
                fileID = fileInfo.JoinAspect.Value;
                return readFile;
            }

            // When no file could be read, fileID is 0 and the result is default(T), which callers
            // must tell apart from a real read.
            fileID = 0;
            return default(T);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.readAttempt = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
