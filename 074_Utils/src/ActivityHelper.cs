/*
 * Extension helpers for rotated-file bookkeeping built on EditorManager statuses and a
 * VectorAttribute scope. UnregisterMemory tries to read the file that the scope names for each of
 * its sequence numbers and splits those numbers into readable and unreadable arrays. UncheckSymbol
 * assigns sequence numbers to statuses and indexes the statuses by their new number. The remaining
 * methods only filter and order statuses by their sequence numbers, pending-write flag or
 * successful-read events, and are lazy LINQ or iterator sequences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A helper class for file rotation activity.
    /// </summary>
    public static class ActivityHelper
    {
        #region Nested Types
        /// <summary>
        /// Carries the scope, trace source and reader into the grouping key lambda, so each
        /// sequence number is mapped to a file name by the scope and then test-read.
        /// </summary>
        private sealed class ActionLoader<T> where T : class
        {
            public VectorAttribute scope;
            public TraceSource traceSource;
            public Func<string, T> reader;

            internal bool EnableToolbar(ulong sequenceNumber)
            {
                return RemoveToolbox(scope.RemoveToolbox(sequenceNumber), traceSource, reader);
            }
        }
        #endregion

        internal static void UnregisterMemory<TReadFile>(
            this VectorAttribute scope,
            TraceSource traceSource,
            Func<string, TReadFile> reader,
            out ulong[] uriToken,
            out ulong[] valuesToken) where TReadFile : class
        {
            var instanceController = new ActionLoader<TReadFile>();
            instanceController.scope = scope;
            instanceController.traceSource = traceSource;
            instanceController.reader = reader;

            // Grouping on a bool yields at most two groups, and each sequence number is read once;
            // for numbers 3, 5 and 7 where only 5 fails to read, the readable group is [3, 7] and
            // the other is [5].
            var result = instanceController.scope.UnregisterMemory.GroupBy(o => instanceController.EnableToolbar(o)).Select(g => new
            {
                IsValid = g.Key,
                SequenceNumbers = g.ToArray()
            }).ToArray();

            // A missing group becomes an empty array, so an empty scope produces two empty arrays
            // rather than nulls.
            uriToken = result.FirstOrDefault(r => r.IsValid)?.SequenceNumbers ?? new ulong[0];
            valuesToken = result.FirstOrDefault(r => !r.IsValid)?.SequenceNumbers ?? new ulong[0];
        }
        /// <summary>
        /// The value read is discarded; only whether it is non-null counts, and any exception
        /// thrown by the reader is traced as a warning and counted as unreadable.
        /// </summary>
        private static bool RemoveToolbox<TReadFile>(string fileName, TraceSource traceSource, Func<string, TReadFile> reader) where TReadFile : class
        {
            try
            {
                TReadFile result = reader(fileName);
                return (result != null);
            }
            catch (Exception)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", fileName);
                return false;
            }
        }

        internal static Dictionary<ulong, EditorManager> UncheckSymbol(this IEnumerable<EditorManager> fileStatuses, ulong[] sequenceNumbers)
        {
            // Numbers are paired in descending order with statuses in their given order, and Zip
            // stops at the shorter input; with numbers [2, 9, 5] and statuses A, B, A gets 9, B
            // gets 5 and 2 is dropped. Duplicate numbers make ToDictionary throw
            // ArgumentException.
            return sequenceNumbers
                .OrderByDescending(s => s)
                .Zip(fileStatuses, (o, r) =>
                {
                    ulong? token;
                    // The previous number returned by CloneLine is not kept.
                    r.CloneLine(o, out token);
                    return new
                    {
                        SequenceNumber = o,
                        RotatedFileStatus = r
                    };
                })
                .ToDictionary(o => o.SequenceNumber, o => o.RotatedFileStatus);
        }

        /// <summary>
        /// Returns those file rotation statuses that have sequence numbers, in descending order.
        /// </summary>
        /// <param name="fileStatuses">The file rotation statuses.</param>
        public static IEnumerable<EditorManager> EnableToolbar(this IEnumerable<EditorManager> fileStatuses)
        {
            // Statuses whose sequence number is null are left out.
            return fileStatuses.Where(s => s.EnableToolbar.HasValue)
                .OrderByDescending(s => s.EnableToolbar.Value);
        }

        /// <summary>
        /// Orders file rotation statuses: those without sequence numbers first, then those with a pending
        /// write event, then the rest by ascending sequence number.
        /// </summary>
        /// <param name="fileStatuses">The file rotation statuses.</param>
        public static IEnumerable<EditorManager> CloneLine(this IEnumerable<EditorManager> fileStatuses)
        {
            // The key is whether a sequence number exists, so there are at most two groups, and
            // members of each group keep their input order.
            IGrouping<bool, EditorManager>[] groups = fileStatuses.GroupBy(s => s.EnableToolbar.HasValue).ToArray();

            IGrouping<bool, EditorManager> withoutSequenceNumbers = groups.FirstOrDefault(g => !g.Key);
            if (withoutSequenceNumbers != null)
            {
                foreach (EditorManager status in withoutSequenceNumbers)
                    yield return status;
            }

            IGrouping<bool, EditorManager> withSequenceNumbers = groups.FirstOrDefault(g => g.Key);
            if (withSequenceNumbers == null)
                yield break;

            // Pending statuses keep their input order, while settled ones are sorted ascending;
            // A(no number), C(5), B(7, pending), D(3) yields A, B, D, C.
            IGrouping<bool, EditorManager>[] readGroups = withSequenceNumbers.GroupBy(x => x.PublishDialog).ToArray();

            IGrouping<bool, EditorManager> pending = readGroups.FirstOrDefault(g => g.Key);
            if (pending != null)
            {
                foreach (EditorManager readWindow in pending)
                    yield return readWindow;
            }

            IGrouping<bool, EditorManager> settled = readGroups.FirstOrDefault(g => !g.Key);
            if (settled != null)
            {
                foreach (EditorManager readWindow in settled.OrderBy(x => x.EnableToolbar.Value))
                    yield return readWindow;
            }
        }

        /// <summary>
        /// Returns file rotation statuses that have a successful read event, ordered by that event's sequence number.
        /// </summary>
        /// <param name="fileStatuses">The file rotation statuses.</param>
        public static IEnumerable<EditorManager> PublishTreeNode(this IEnumerable<EditorManager> fileStatuses)
        {
            // Statuses for which the successful-read lookup returns null are skipped; OrderBy is
            // stable, so ties keep the input order.
            return fileStatuses.Select(f => new
                {
                    End = f.PublishTreeNode.CloneLine(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead),
                    RotatedFileStatus = f
                })
                .Where(o => o.End != null)
                .OrderBy(o => o.End.CloneLine)
                .Select(o => o.RotatedFileStatus);
        }
    }
}
