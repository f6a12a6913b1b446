namespace PRIRORA.UtilsLib
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.UtilsLib.FileRotate;

    /// <summary>
    /// When rotating files a file write operation takes care of actually writing a file, retrying a set number of times.
    /// </summary>
    public class LineSettingsStubLoader<T> : SelectionEventArgsStubLoader
    {
        /// <summary>
        /// Default number of times to retry writing to a file.
        /// </summary>
        public const uint defaultWriteAttempts = 1;

        /// <summary>
        /// The object which is to be rotated.
        /// </summary>
        private T item;

        private Func<T, string, bool> writeAttempt;

        /// <summary>
        /// The id number of the rotated file.
        /// </summary>
        private readonly ulong fileID;

        /// <summary>
        /// The default of one attempt means no retry unless the count is raised.
        /// </summary>
        private uint writeAttempts = defaultWriteAttempts;


        /// <summary>
        /// Initializes a new instance of the <see cref="LineSettingsStubLoader{T}"/> class.
        /// </summary>
        /// <param name="itemToRotate">The object to set up file rotation for</param>
        /// <param name="tryToWrite">A function to try to write to a file</param>
        /// <param name="fileID">The current highest trace id</param>
        public LineSettingsStubLoader(T itemToRotate, Func<T, string, bool> tryToWrite, ulong fileID)
        {
            this.item = itemToRotate;
            this.writeAttempt = tryToWrite;
            this.fileID = fileID;
        }

        /// <summary>
        /// Gets or sets the number of write attempts.
        /// </summary>
        public uint FormatProcessAndTestStream
        {
            get
            {
                return this.writeAttempts;
            }
            set
            {
                this.writeAttempts = value;
            }
        }

        /// <summary>
        /// Attempts to rotate into a new file.
        /// </summary>
        /// <param name="fileRotateSettings">The object to use to get file rotation settings</param>
        /// <param name="fileInfo">The file information</param>
        /// <param name="fileProvider">The object to use to get file paths and create files</param>
        /// <param name="newFileID">The new highest trace id</param>
        /// <returns>True if successful, false otherwise.</returns>
        internal bool SortVectorAndTestStream(DialogEventArgsStubLoader fileRotateSettings, BitmapInvokerStubLoader fileInfo, FunctionTypeStubLoader fileProvider, out ulong? newFileID)
        {
            // The target path comes from the fixed file ID, so every retry writes to the same
            // path.
            this.FilePath = fileProvider.QuoteOptions(this.fileID);

            // An existing file is never overwritten; the write fails at once with no attempt made.
            if (File.Exists(this.FilePath))
            {
                this.ClearTextFileAndTestStream(TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", this.FilePath);
                newFileID = null;
                return false;
            }

            // A count of zero skips the loop and the method returns false without writing.
            for (int attempt = 1; attempt <= this.FormatProcessAndTestStream; attempt++)
            {
                try
                {
                    if (this.writeAttempt(this.item, this.FilePath))
                    {
                        this.ClearTextFileAndTestStream(TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", this.FilePath, attempt);

                        // The write counts as a success even when the rotation number is not
                        // updated; only the SuccessfulWrite event depends on that update.
                        if (fileInfo.UnregisterEditor(this.fileID, out newFileID))
                        {
                            fileInfo.QuoteOptions(fileRotateSettings.DetachBookmark, FileEvent.SuccessfulWrite, this.FilePath);
                        }

                        return true;
                    }

                    this.ClearTextFileAndTestStream(TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", this.FilePath, attempt);
                }
                catch (Exception ex)
                {
                    this.ClearTextFileAndTestStream(TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", this.FilePath, attempt, ex.Message);
                }

                // Each failed attempt, whether it returned false or threw, records its own
                // FailedWrite event.
                fileInfo.QuoteOptions(fileRotateSettings.DetachBookmark, FileEvent.FailedWrite, fileProvider.QuoteOptions(this.fileID));
            }

            // Exhausting every attempt gives false and leaves no new file ID.
            newFileID = null;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.item = default(T);
                    this.writeAttempt = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
