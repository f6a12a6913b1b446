/*
 * Reads and writes numbered files whose paths come from AddinQueue.OpenStub for a sequence number,
 * and sorts forms around those reads and writes. Edit splits a queue's sequence numbers by whether
 * reader accepts each path, and LoadQueue pairs sequence numbers with forms.
 * ContextTree.SearchWindow returns the first form's file that reads without throwing.
 * PageService.CloseDevice writes one content value to a new file, with a set number of attempts.
 * Both share PageInfo, which holds the current FilePath and an optional TraceSource, and each
 * dispose override clears its own references before calling the base.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public static class DriveEventArgs
    {
        /// <summary>
        /// Tries reader on the path of every sequence number in BatchBuildMenu and groups the
        /// numbers by the outcome, keeping their order within each group. Example: numbers 1, 2, 3
        /// where reading 2 throws gives readable [1, 3] and unreadable [2].
        /// </summary>
        internal static void Edit<T>(this AddinQueue adQueue, TraceSource traceSource, Func<string, T> reader, out ulong[] readable, out ulong[] unreadable)
            where T : class
        {
            var partition = (
                from x in adQueue.BatchBuildMenu
                group x by DriveEventArgs.DetachIcon(adQueue.OpenStub(x), traceSource, reader)
                into y
                select new LineLayout<bool, ulong[]>(y.Key, y.ToArray())
                ).ToArray();

            // There are at most two groups, true and false; when one is absent, FirstOrDefault
            // yields null and that output becomes an empty array rather than null.
            readable = partition.FirstOrDefault(x => x.isValid)?.sequenceNumbers ?? new ulong[0];
            unreadable = partition.FirstOrDefault(x => !x.isValid)?.sequenceNumbers ?? new ulong[0];
        }

        /// <summary>
        /// Counts a path as readable only when reader returns non-null without throwing. A thrown
        /// exception is logged as a warning and swallowed, while a null result gives false with no
        /// log.
        /// </summary>
        private static bool DetachIcon<T>(string path, TraceSource traceSource, Func<string, T> reader)
            where T : class
        {
            try
            {
                return reader(path) != null;
            }
            catch (Exception)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", path);
                return false;
            }
        }

        /// <summary>
        /// Sorts the numbers from highest to lowest and pairs them with forms in the order given;
        /// Zip stops at the shorter sequence, so extra numbers or forms are dropped. Example:
        /// numbers [3, 5, 1] with forms A, B pairs 5 with A and 3 with B. Duplicate keys make
        /// ToDictionary throw.
        /// </summary>
        internal static Dictionary<ulong, Form> LoadQueue(
            this IEnumerable<Form> forms, ulong[] sequenceNumbers)
        {
            return sequenceNumbers.OrderByDescending(x => x).
                Zip(forms, (x, y) =>
                {
                    ulong? rotatedSequenceNumber;
                    // The bool result and rotatedSequenceNumber are both discarded; the call is
                    // made only for its effect on the form.
                    y.ChangeMemory(x, out rotatedSequenceNumber);
                    return new ContextEventArgs<ulong, Form>(x, y);
                }).
                ToDictionary(x => x.sequenceNumber, x => x.rotatedFileStatus);
        }

        /// <summary>
        /// Keeps only forms with a ListBuilder value and puts the highest first; after the filter
        /// the ?? 0 fallback only satisfies the nullable type.
        /// </summary>
        public static IEnumerable<Form> ConnectSymbol(this IEnumerable<Form> forms)
        {
            return forms.
                Where(x => (x.ListBuilder != null)).
                OrderByDescending(x => x.ListBuilder ?? 0);
        }

        /// <summary>
        /// Pairs each form with the result of CloneDirectory for SuccessfulRead, drops forms where
        /// that is null, and sorts the rest ascending by the result's ChangeMemory before returning
        /// just the forms.
        /// </summary>
        public static IEnumerable<Form> UncheckQueue(
            this IEnumerable<Form> forms)
        {
            return forms.
                Select(
                    x => new GroupEventArgs<FormSerializer, Form>(
                        x.AttachNetwork.CloneDirectory(FileEvent.SuccessfulRead),
                        x)).
                Where(x => (x.readEvent != null)).
                OrderBy(x => x.readEvent.ChangeMemory).Select(x => x.fs);
        }
    }

    internal abstract class DockingPaneTree : AddinQueue
    {
        IEnumerable<ulong> AddinQueue.BatchBuildMenu => throw new NotSupportedException();

        string AddinQueue.OpenStub(ulong sequenceNumber)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// FilePath can be set only by derived classes, and TraceSource may stay null, in which case no
    /// logging happens.
    /// </summary>
    public abstract class PageInfo : ComponentConverter
    {
        private string filePath;
        private TraceSource traceSource;

        protected PageInfo()
        {
        }

        public string FilePath
        {
            get => filePath;
            protected set => filePath = value;
        }

        public TraceSource TraceSource
        {
            get => traceSource;
            set => traceSource = value;
        }

        protected void ChangeTemplate(TraceEventType eventType, string message, params object[] p)
        {
            var traceSource = TraceSource;
            // A null source drops the message silently; events are always written with id 0.
            traceSource?.TraceEvent(eventType, 0, message, p);
        }

        protected override void LoadQueue(bool disposing)
        {
            try
            {
                // Managed references are cleared only on the disposing path. The base call sits in
                // finally so base cleanup runs even if this step throws.
                if (disposing)
                    TraceSource = null;
            }
            finally
            {
                base.LoadQueue(disposing);
            }
        }
    }

    public class ContextTree<T> :
        PageInfo
    {
        private Func<string, T> reader;

        public ContextTree(Func<string, T> reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Tries forms with a ListBuilder value in the order given and returns the first read that
        /// does not throw, even if it returns null. On failure it records FailedRead on that form
        /// and moves to the next. If every read fails, or there are no such forms, the result is
        /// default(T) with sequenceNumber 0.
        /// </summary>
        internal T SearchWindow(
            MenuItemScope scope,
            IEnumerable<Form> forms, 
            AddinQueue queue, 
            out ulong sequenceNumber)
        {
            foreach (var x in forms.Where(x => (x.ListBuilder != null)))
            {
                // FilePath is set before reading so the log and event calls use the same path; it
                // keeps the last tried path once the method returns.
                FilePath = queue.OpenStub(x.ListBuilder ?? 0);
                ChangeTemplate(
                    TraceEventType.Information, 
                    "File rotation attempting read from {0}.",
                    FilePath);
                T result;
                try
                {
                    result = reader(FilePath);
                }
                catch (Exception)
                {
                    ChangeTemplate(
                        TraceEventType.Error,
                        "File rotation failed to read from {0}.",
                        FilePath);
                    x.ResolveActivator(
                        scope.UncheckSolution, 
                        FileEvent.FailedRead, 
                        FilePath);
                    continue;
                }

                x.ResolveActivator(
                    scope.UncheckSolution, 
                    FileEvent.SuccessfulRead, 
                    FilePath);
                // Reports which form's file was returned, so the caller can tell which entry
                // succeeded.
                sequenceNumber = x.ListBuilder ?? 0;

                return result;
            }

            sequenceNumber = 0;
            return default(T);
        }

        protected override void LoadQueue(bool disposing)
        {
            try
            {
                if (disposing)
                    reader = null;
            }
            finally
            {
                base.LoadQueue(disposing);
            }
        }
    }

    public class PageService<T> : PageInfo
    {
        private T content;

        private Func<T, string, bool> writer;

        /// <summary>
        /// Attempts count from 1, so the default of one means one write and no retry.
        /// </summary>
        public const uint firstLog = 1;
        private readonly ulong sequenceNumber;

        public PageService(T content, Func<T, string, bool> writer, ulong sequenceNumber)
        {
            this.content = content;
            this.writer = writer;
            this.sequenceNumber = sequenceNumber;
        }

        private uint attempts = PageService<T>.firstLog;

        /// <summary>
        /// Sets how many write attempts CloseDevice makes. At 0 the loop never runs, and the method
        /// returns false without calling writer or recording any event.
        /// </summary>
        public uint EnableDatabase
        {
            get => attempts;
            set => attempts = value;
        }

        internal bool CloseDevice(
            MenuItemScope scope,
            Form form,
            AddinQueue queue,
            out ulong? rotatedSequenceNumber)
        {
            // The path comes from this instance's fixed sequence number, so every attempt writes
            // to the same file.
            FilePath = queue.OpenStub(sequenceNumber);

            // Refuses to overwrite an existing file, returning false without recording any event
            // on the form.
            if (File.Exists(FilePath))
            {
                ChangeTemplate(
                    TraceEventType.Error, 
                    "FileRotate.RotatedFileWriteOperation: {0} already exists.",
                    FilePath);
                rotatedSequenceNumber = default(ulong?);
                return false;
            }

            // Note that the attempt counter is 1-based, not 0-based.
            for (var attempt = PageService<T>.firstLog;
                attempt <= EnableDatabase;
                ++attempt)
            {
                try
                {
                    // A false return counts as a failed attempt just like an exception; both fall
                    // through to the FailedWrite record below. Example: with EnableDatabase 3,
                    // writer returning false, false, true logs two warnings, records two
                    // FailedWrite events, then succeeds on attempt 3.
                    if (writer(content, FilePath))
                    {
                        ChangeTemplate(
                            TraceEventType.Verbose,
                            "File rotator wrote to {0} on attempt {1}.",
                            FilePath,
                            attempt);

                        // SuccessfulWrite is recorded only when ChangeMemory returns true, but the
                        // method returns true either way. rotatedSequenceNumber carries whatever
                        // ChangeMemory reports.
                        if (form.ChangeMemory(sequenceNumber, out rotatedSequenceNumber))
                            form.ResolveActivator(
                                scope.UncheckSolution,
                                FileEvent.SuccessfulWrite,
                                FilePath);

                        return true;
                    }

                    ChangeTemplate(
                        TraceEventType.Warning,
                        "File rotator failed to write to {0} on attempt {1}.",
                        FilePath,
                        attempt);
                }
                catch (Exception e)
                {
                    ChangeTemplate(
                        TraceEventType.Error,
                        "File rotator failed to write to {0} on attempt {1}: {2}.",
                        FilePath,
                        attempt,
                        e.Message);
                }

                // Recorded once for each failed attempt, not once per call.
                form.ResolveActivator(
                    scope.UncheckSolution,
                    FileEvent.FailedWrite,
                    queue.OpenStub(sequenceNumber));
            }

            rotatedSequenceNumber = default(ulong?);
            return false;
        }

        protected override void LoadQueue(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    content = default(T);
                    writer = null;
                }
            }
            finally
            {
                base.LoadQueue(disposing);
            }
        }
    }
}
