using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    internal abstract class PathCollection : TeltanexSet
    {
        protected PathCollection()
        {
        }

        /// <summary>
        /// These members always throw NotSupportedException, so a PathCollection cannot be passed
        /// where a TeltanexSet must list numbers or map them to paths.
        /// </summary>
        IEnumerable<ulong> TeltanexSet.LoadCommand => throw new NotSupportedException();

        string TeltanexSet.CleanEditor(ulong number)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Defines a base class for file rotators. 
    /// </summary>
    public abstract class TextFileProvider : PackageService
    {
        private string filePath;
        private System.Diagnostics.TraceSource traceSource;

        protected TextFileProvider()
        {
        }

        /// <summary>
        /// Gets the path of the file identified by the read/write configuration.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            protected set { filePath = value; }
        }

        public System.Diagnostics.TraceSource TraceSource
        {
            get { return traceSource; }
            set { traceSource = value; }
        }

        /// <summary>
        /// Tracing is optional; when no TraceSource is set, messages are dropped.
        /// </summary>
        protected void UncheckEmulator(System.Diagnostics.TraceEventType eventType, string format, params object[] args)
        {
            // The property is copied to a local so that a concurrent reset to null cannot slip in
            // between the check and the call.
            System.Diagnostics.TraceSource trace = TraceSource;
            if (trace != null)
                trace.TraceEvent(eventType, 0, format, args);
        }

        protected override void RegisterEmulator(bool disposing)
        {
            // The finally makes sure the base cleanup runs even if clearing local state throws.
            try
            {
                if (disposing)
                    TraceSource = null;
            }

            finally
            {
                base.RegisterEmulator(disposing);
            }
        }
    }

    /// <summary>
    /// Reads from a source file. 
    /// </summary>
    /// <typeparam name="T">
    /// A type that stores all necessary context for a source file. Can be a string.
    /// </typeparam>
    public class SelectionToken<T> : TextFileProvider
    {
        private Func<string, T> reader;

        public SelectionToken(Func<string, T> read)
        {
            reader = read;
        }

        /// <summary>
        /// Reads from an appropriate file as determined by the TeltanexSet provided.
        /// 
        /// The number of attempts is determined by the number of valid configurations supplied.
        /// </summary>
        /// <param name="context">The execution context. This records whether the read was successful.</param>
        /// <param name="streams">The collection of all configuration.</param>
        /// <param name="paths">A RotationNumberFilePath mapping.</param>
        /// <param name="readNumber">The sequence number that was read successfully.</param>
        internal T ResolveServer(ConditionTree context, System.Collections.Generic.IEnumerable<Stream> streams, TeltanexSet paths, out ulong readNumber)
        {
            // Streams are tried in the order given, and unnumbered ones are skipped; the caller's
            // ordering decides which file is read first.
            foreach (Stream stream in streams.Where(item => item.ListView.HasValue))
            {
                // FilePath is left at the last path tried, so after a failed run it names the
                // final failing file.
                FilePath = paths.CleanEditor(stream.ListView.Value);
                UncheckEmulator(System.Diagnostics.TraceEventType.Information, "File rotation attempting read from {0}.", FilePath);

                T result;
                try
                {
                    result = reader(FilePath);
                }
                catch (Exception)
                {
                    UncheckEmulator(System.Diagnostics.TraceEventType.Error, "File rotation failed to read from {0}.", FilePath);
                    // Each failed read records an event with a fresh id from the context before
                    // moving on to the next stream.
                    stream.EnableDisk(context.PublishProject, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead, FilePath);
                    continue;
                }

                stream.EnableDisk(context.PublishProject, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead, FilePath);
                readNumber = stream.ListView.Value;
                return result;
            }

            // When no stream reads successfully, readNumber is 0 and the result is default(T),
            // which callers cannot tell apart from a real read of number 0.
            readNumber = 0;
            return default(T);
        }

        protected override void RegisterEmulator(bool disposing)
        {
            try
            {
                if (disposing)
                    reader = null;
            }

            finally
            {
                base.RegisterEmulator(disposing);
            }
        }
    }

    /// <summary>
    ///     Writes to a file.
    /// </summary>
    /// <typeparam name="T">
    ///     A type that stores all necessary context for a file. Can be a string.
    /// </typeparam>
    public class EditorScope<T> : TextFileProvider
    {
        /// <summary>
        ///     Sets the default number of file write attempts.
        /// </summary>
        public const uint currentPropStore = 1u;

        private T specification;
        private Func<T, string, bool> writeAction;
        private readonly ulong sequenceNumber;
        private uint attempts = currentPropStore;

        /// <summary>
        ///     Creates a new instances of a rotating file write operation.
        /// </summary>
        /// <param name="fileSpecification">
        ///     The string or other configuration specifying the file to which to write. 
        /// </param>
        /// <param name="write">
        ///     A function that will use the `fileSpecification` to write to a file. The function may throw exceptions.
        /// </param>
        /// <param name="number">
        ///     A sequence number. This identifies the unique log file currently being written to.
        /// </param>
        public EditorScope(T fileSpecification, Func<T, string, bool> write, ulong number)
        {
            specification = fileSpecification;
            writeAction = write;
            sequenceNumber = number;
        }

        /// <summary>
        ///     Gets or sets the number of write attempts `TestFunction` makes until writing to the log file is successful.
        ///     By default this value is `currentPropStore`.
        /// </summary>
        public uint CloseForm
        {
            get { return attempts; }
            set { attempts = value; }
        }

        /// <summary>
        ///     Attempts to write with the writeAction delegate. The operation of write is determined by the TeltanexSet provided.
        /// </summary>
        /// <param name="context">
        ///     The execution context. This records whether the write was successful.
        /// </param>
        /// <param name="status">The status of the file that is written to.</param>
        /// <param name="paths">A RotationNumberFilePath mapping.</param>
        /// <param name="written">The sequence number that was written to successfully.</param>
        internal bool TestFunction(ConditionTree context, Stream status, TeltanexSet paths, out ulong? written)
        {
            FilePath = paths.CleanEditor(sequenceNumber);

            // An existing file is never overwritten; the write fails at once, with no retries and
            // no failed-write event.
            if (System.IO.File.Exists(FilePath))
            {
                UncheckEmulator(System.Diagnostics.TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", FilePath);
                written = default(ulong?);
                return false;
            }

            // With CloseForm set to 0 the loop does not run at all and the method returns false
            // without calling writeAction.
            for (int attempt = 1; attempt <= CloseForm; attempt++)
            {
                try
                {
                    // A write counts as successful only when the delegate returns true; a false
                    // return and an exception are both retried.
                    if (writeAction(specification, FilePath))
                    {
                        UncheckEmulator(System.Diagnostics.TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", FilePath, attempt);
                        // The success event is recorded only when the status stream accepts the
                        // number, yet the method still returns true either way.
                        if (status.CleanFunction(sequenceNumber, out written))
                            status.EnableDisk(context.PublishProject, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite, FilePath);

                        return true;
                    }

                    UncheckEmulator(System.Diagnostics.TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", FilePath, attempt);
                }

                catch (Exception ex)
                {
                    UncheckEmulator(System.Diagnostics.TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", FilePath, attempt, ex.Message);
                }

                // Each failed attempt, whether it returned false or threw, records its own
                // failed-write event.
                status.EnableDisk(context.PublishProject, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedWrite, paths.CleanEditor(sequenceNumber));
            }
            written = default(ulong?);
            return false;
        }

        protected override void RegisterEmulator(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    specification = default(T);
                    writeAction = null;
                }
            }

            finally
            {
                base.RegisterEmulator(disposing);
            }
        }
    }
}
