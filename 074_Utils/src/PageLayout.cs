/*
 * Supports a rotated-file scheme keyed by unsigned sequence numbers: an AddinScope supplies the
 * numbers and maps each one to a path, and the PageLayout extensions sort numbers and
 * ActivatorConverter statuses into the orders used for reading. ActionFactory reads through
 * statuses in turn, and ToolbarDictionary writes to a path that must not exist yet, retrying on
 * failure. Both log through the optional TraceSource held by OptionsSet and publish events stamped
 * with numbers drawn from a shared ProjectLoader. The last three classes test a value against a
 * range, clamp it into the range, or wrap it into the range. Defining TRACE keeps the
 * TraceSource.TraceEvent calls compiled in.
 */
#define TRACE

namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public static class PageLayout
    {
        /// <summary>
        /// GroupBy on a Boolean key yields at most two groups, and each keeps its numbers in source
        /// order; a missing group becomes an empty array. Example: numbers 3, 4, 5 where reading
        /// path 4 throws give readable {3, 5} and unreadable {4}.
        /// </summary>
        internal static void ProcessVector<T>(this AddinScope scope, TraceSource trace, Func<String, T> reader, out UInt64[] readable, out UInt64[] unreadable) where T : class
        {
            var r = scope.ProcessVector.GroupBy(number => ConnectStream(scope.ConnectStream(number), trace, reader)).Select(group => new ProjectSettings<Boolean, UInt64[]>(group.Key, group.ToArray())).ToArray();
            var i = r.FirstOrDefault(result => result.isValid);
            readable = (i != null) ? i.sequenceNumbers : new UInt64[] { };
            var c = r.FirstOrDefault(result => !result.isValid);
            unreadable = (c != null) ? c.sequenceNumbers : new UInt64[] { };
        }

        /// <summary>
        /// A reader that returns null also counts as unreadable, but only a thrown exception is
        /// logged as a warning.
        /// </summary>
        private static Boolean ConnectStream<T>(String path, TraceSource trace, Func<String, T> reader) where T : class
        {
            try { return (reader(path) != null); }
            catch (Exception) { trace.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", path); return false; }
        }

        /// <summary>
        /// Numbers are sorted highest first and paired with statuses in enumeration order; Zip
        /// stops at the shorter input. Example: numbers {2, 7, 5} with statuses A, B give A→7 and
        /// B→5, and 2 is dropped. Duplicate numbers make ToDictionary throw, and the AddDrive out
        /// value is discarded.
        /// </summary>
        internal static Dictionary<UInt64, ActivatorConverter> FormatAction(this IEnumerable<ActivatorConverter> statuses, UInt64[] sequenceNumbers)
        {
            return sequenceNumbers.OrderByDescending(number => number).Zip(statuses, (number, status) =>
            {
                UInt64? ignored;
                status.AddDrive(number, out ignored);
                return new AssistantToken<UInt64, ActivatorConverter>(number, status);
            }).ToDictionary(pair => pair.sequenceNumber, pair => pair.rotatedFileStatus);
        }

        public static IEnumerable<ActivatorConverter> ResolveCommand(this IEnumerable<ActivatorConverter> statuses)
        {
            // Drops statuses that have no number and puts the highest number first.
            return statuses.Where(status => status.ResolveCommand != null).OrderByDescending(status => status.ResolveCommand.Value);
        }

        /// <summary>
        /// Yields unnumbered statuses first, then numbered closed ones in input order, then
        /// numbered open ones by ascending number. The GroupBy and ToArray calls enumerate the
        /// whole input on the first MoveNext. Example: A(none), B(3, closed), C(5, open), D(1,
        /// open) yields A, B, D, C.
        /// </summary>
        public static IEnumerable<ActivatorConverter> AddDrive(this IEnumerable<ActivatorConverter> statuses)
        {
            var byNumbered = statuses.GroupBy(status => status.ResolveCommand != null).ToArray();
            var e = byNumbered.FirstOrDefault(group => !group.Key);
            if (e != null)
            {
                foreach (var status in e)
                { yield return status; }
            }
            var numbered = byNumbered.FirstOrDefault(group => group.Key);
            if (numbered == null)
            { yield break; }
            var byClosed = numbered.GroupBy(status => status.CloseAction).ToArray();
            var closed = byClosed.FirstOrDefault(group => group.Key);
            if (closed != null)
            {
                foreach (var status in closed)
                { yield return status; }
            }
            var open = byClosed.FirstOrDefault(group => !group.Key);
            if (open != null)
            {
                foreach (var status in open.OrderBy(item => item.ResolveCommand.Value))
                { yield return status; }
            }
        }

        public static IEnumerable<ActivatorConverter> FreeClient(this IEnumerable<ActivatorConverter> statuses)
        {
            // Keeps only statuses whose FreeClient lookup finds a SuccessfulRead event, and orders
            // them by that event's AddDrive value, smallest first.
            return statuses.Select(status => new
            {
                ReadEvent = status.FreeClient.AddDrive(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead),
                Status = status
            }).Where(entry => entry.ReadEvent != null).OrderBy(entry => entry.ReadEvent.AddDrive).Select(entry => entry.Status);
        }
    }

    /// <summary>
    /// Both AddinScope members are explicit implementations that throw NotSupportedException. A
    /// derived class can replace them only by re-implementing the interface.
    /// </summary>
    abstract class GroupType : AddinScope
    {
        protected GroupType() { }

        IEnumerable<UInt64> AddinScope.ProcessVector { get { throw new NotSupportedException(); } }

        String AddinScope.ConnectStream(UInt64 sequenceNumber)
        { throw new NotSupportedException(); }
    }
    public abstract class OptionsSet : ConditionResolver
    {
        TraceSource traceSource;

        String filePath;

        protected OptionsSet()
        { }

        public String FilePath
        {
            get { return filePath; }
            protected set { filePath = value; }
        }

        public TraceSource TraceSource
        {
            get { return traceSource; }
            set { traceSource = value; }
        }

        protected void IncreaseBookmark(TraceEventType eventType, String format, params Object[] args)
        {
            // Copying the property into a local means a concurrent reset to null between the check
            // and the call cannot cause a NullReferenceException. When no TraceSource is set,
            // nothing is logged.
            var e = this.TraceSource; if (e != null) e.TraceEvent(eventType, 0, format, args);
        }

        /// <summary>
        /// The finally block runs base cleanup even if clearing the field throws.
        /// </summary>
        protected override void CloneComponent(Boolean disposing)
        {
            try { if (disposing) { this.TraceSource = null; } }

            finally { base.CloneComponent(disposing); }
        }
    }

    public class ActionFactory<T> : OptionsSet
    {
        Func<String, T> reader;

        public ActionFactory(Func<String, T> reader)
        { this.reader = reader; }

        /// <summary>
        /// Tries numbered statuses in enumeration order. A reader exception publishes FailedRead
        /// and moves on to the next status; the first success publishes SuccessfulRead and returns
        /// the content with its number. A null result from the reader counts as success here,
        /// unlike in PageLayout. If no status succeeds, the method returns default(T) with number
        /// 0.
        /// </summary>
        internal T JoinGroup(ProjectLoader counter, IEnumerable<ActivatorConverter> statuses, AddinScope scope, out UInt64 sequenceNumber)
        {
            foreach (var status in statuses.Where(item => item.ResolveCommand != null))
            {
                // FilePath is overwritten on each attempt, so it ends up holding the last path
                // tried.
                var y = scope; var ab = status.ResolveCommand.Value; FilePath = y.ConnectStream(ab); IncreaseBookmark(TraceEventType.Information, "File rotation attempting read from {0}.", FilePath);
                T ac; try { ac = reader(FilePath); }
                catch (Exception) { IncreaseBookmark(TraceEventType.Error, "File rotation failed to read from {0}.", FilePath); status.Publish(counter.FormatAction, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead, FilePath); continue; }
                status.Publish(counter.FormatAction, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead, FilePath);
                ab = status.ResolveCommand.Value; sequenceNumber = ab;
                return ac;
            }
            sequenceNumber = 0; return default(T);
        }

        protected override void CloneComponent(Boolean disposing)
        {
            try { if (disposing) { this.reader = null; } }

            finally { base.CloneComponent(disposing); }
        }
    }

    public class ToolbarDictionary<T> : OptionsSet
    {
        public const UInt32 managerInitialized = 1u;

        /// <summary>
        /// The attempt count defaults to 1. If CloseNetwork is set to 0, the loop never runs and
        /// EnableSymbol returns false without calling the writer.
        /// </summary>
        uint attempts = managerInitialized;
        T content;

        Func<T, String, Boolean> writer;
        readonly UInt64 sequenceNumber;

        public ToolbarDictionary(T content, Func<T, String, Boolean> writer, UInt64 sequenceNumber)
        { this.content = content; this.writer = writer;this.sequenceNumber=sequenceNumber; }

        public UInt32 CloseNetwork { get { return attempts; } set { attempts = value; } }

        /// <summary>
        /// An existing file is never overwritten. Each attempt in which the writer returns false or
        /// throws is logged and publishes FailedWrite. Example: with CloseNetwork 3 and a writer
        /// that returns false, throws, then returns true, two FailedWrite events are published and
        /// the call succeeds on attempt 3.
        /// </summary>
        internal Boolean EnableSymbol(ProjectLoader counter, ActivatorConverter status, AddinScope scope, out UInt64? writtenNumber)
        {
            FilePath = scope.ConnectStream(sequenceNumber);
            if (File.Exists(FilePath))
            {
                IncreaseBookmark(TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", FilePath);
                writtenNumber = null;
                return false;
            }
            for (var x = 1; x <= CloseNetwork; x++)
            {
                try
                {
                    if (writer(content, FilePath))
                    {
                        IncreaseBookmark(TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", FilePath, x);
                        
                        // SuccessfulWrite is published only when AddDrive accepts the number, yet
                        // the method still returns true when it does not.
                        if (status.AddDrive(sequenceNumber, out writtenNumber))
                            status.Publish(counter.FormatAction, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite, FilePath);
                        
                        return true;
                    }
                    else IncreaseBookmark(TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", FilePath, x);
                }
                catch (Exception p) { IncreaseBookmark(TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", FilePath, x, p.Message); }
                status.Publish(counter.FormatAction, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedWrite, scope.ConnectStream(sequenceNumber));
            }
            writtenNumber = null;
            return false;
        }

        protected override void CloneComponent(Boolean disposing)
        {
            try { if (disposing) { this.content = default(T); this.writer = null; } }

            finally { base.CloneComponent(disposing); }
        }
    }

    sealed class ProjectLoader
    {
        UInt32 nextNumber = 1u;
        readonly Object syncRoot = new Object();

        public ProjectLoader() { }

        /// <summary>
        /// Reading the property returns the current value and then increments it under the lock, so
        /// concurrent callers get distinct numbers 1, 2, 3 and so on.
        /// </summary>
        public UInt32 FormatAction { get { lock (this.syncRoot)
                { return nextNumber++; } } }
    }

    public static class PluginSerializer
    {
        /// <summary>
        /// Both bounds are inclusive, and the result is false whenever min is greater than max.
        /// Example: 5 within 1..5 gives true.
        /// </summary>
        public static Boolean ProcessVector(this Int32 value, Int32 min, Int32 max)
        { return (value >= min) && (value <= max); }
    }

    public static class DiskLayout
    {
        /// <summary>
        /// Values below min become min, values above max become max, and anything else is returned
        /// unchanged. Example: 12 in 0..10 gives 10. A null value throws when CompareTo is called
        /// on it.
        /// </summary>
        public static T ProcessVector<T>(this T value, T min, T max) where T : IComparable
        {
            T trackName;
            if (value.CompareTo(min) < 0) trackName = min;
            else if (value.CompareTo(max) > 0) trackName = max;
            else trackName = value;
            return trackName;
        }
    }

    public static class SolutionScope
    {
        /// <summary>
        /// Wraps value cyclically into the inclusive range min..max, whose size is e. A value below
        /// min is first lifted by whole multiples of e, because C# % keeps the sign of the
        /// dividend. Example: min 1, max 3, value −1 is lifted to 2, giving 1 + (1 % 3) = 2; value
        /// 7 gives 1 + (6 % 3) = 1. If max + 1 equals min, e is 0 and the modulo throws
        /// DivideByZeroException.
        /// </summary>
        public static Int32 ProcessVector(Int32 value, Int32 min, Int32 max)
        {
            var e = max - min + 1;
            if (value < min) { value += e * ((min - value) / e + 1); }
            return min + ((value - min) % e);
        }
    }
}
