/*
 * Provides extension methods used around file rotation. SortOptions tries to read the file for
 * every sequence number the generator lists. It splits the numbers into those that read back
 * non-null and those that failed, and returns them as two arrays. ProcessOptions pairs sequence
 * numbers, highest first, with disks and updates each disk with its number. The remaining helpers
 * filter and order disk sequences by sequence number or by the successful-read event, and supply
 * the small predicates and selectors used in those queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Standard methods that should be on <see cref="Enumerable"/>.
    /// </summary>
    public static class TeltanexToken
    {
        internal static void SortOptions<T>(
            this ClientService idGenerator,
            System.Diagnostics.TraceSource trace,
            Func<string, T> seed,
            out ulong[] updatedEarliestSequenceNumbers,
            out ulong[] purgedSequenceNumbers) where T : class
        {
            // Grouping by the read result gives at most two groups, true and false, and numbers
            // keep the generator's order within each group. For numbers 5, 6 and 7 where only 6
            // fails, the outputs are [5, 7] and [6].
            var orderGroups = (from pathSequenceNumber
                                in idGenerator.RebuildDeployment
                              group pathSequenceNumber by
                                ProcessMenuItem<T>(idGenerator.DisposeAspect(pathSequenceNumber), trace, seed)
                              into ordering
                              select new EditorLoader<bool, ulong[]>(
                                ordering.Key, ordering.ToArray())).ToArray();

            var readResult = orderGroups.FirstOrDefault(ViewSolution<T>);
            // A missing group becomes an empty array rather than null.
            updatedEarliestSequenceNumbers = readResult != null
                ? readResult.sequenceNumbers
                : new ulong [0];

            var writeResult = orderGroups.FirstOrDefault(ConnectOutline<T>);
            purgedSequenceNumbers = writeResult != null
                ? writeResult.sequenceNumbers
                : new ulong [0];
        }

        private static bool ProcessMenuItem<T>(
            string filePath,
            System.Diagnostics.TraceSource trace,
            Func<string, T> seed) where T : class
        {
            try
            {
                // A read that returns null counts as a failure just like one that throws; only the
                // exception case is traced.
                return seed.Invoke(filePath) != default(T);
            }
            catch (Exception)
            {
                trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    0,
                    @"Failed to read {0}.",
                    filePath);
                return false;
            }
        }

        internal static Dictionary<ulong, DiskType>
        ProcessOptions(
            this IEnumerable<DiskType> contents,
            ulong[] sequenceNumbers)
        {
            // Zip stops at the shorter sequence, so numbers 3, 9, 5 with disks A and B give 9 to A
            // and 5 to B, and 3 is dropped. Repeated numbers would make ToDictionary throw.
            return sequenceNumbers.OrderByDescending(_ => _)
                                  .Zip(contents, UncheckActivity)
                                  .ToDictionary(_ => _.sequenceNumber, _ => _.rotatedFileStatus);
        }

        public static IEnumerable<DiskType>
        ListReference(this IEnumerable<DiskType> source)
        {
            // Disks with no sequence number are dropped, and the rest come highest number first.
            return source.Where(_ => _.QuoteControl != null)
                         .OrderByDescending(_ => _.QuoteControl.Value);
        }

        public static IEnumerable<DiskType> EnableIcon(
            this IEnumerable<DiskType> source)
        {
            // A null source yields an empty sequence instead of throwing; as an iterator, this
            // check runs on first enumeration, not at the call.
            if (source == null)
            {
                yield break;
            }

            foreach (var item in source)
            {
                yield return item;
            }
        }

        public static IEnumerable<DiskType>
        CopySolution(this IEnumerable<DiskType> acceptedDisks)
        {
            // Keeps only disks whose history holds a successful read, ordered ascending by that
            // read event's JoinPage value.
            return acceptedDisks.Select(_ => new { disk = _, readEvent = _.FreeControl.RebuildForm(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead) })
                                .Where(_ => _.readEvent != null)
                                .OrderBy(_ => _.readEvent.JoinPage)
                                .Select(_ => _.disk);
        }

        #region Ordering Helpers

        private static EditorLoader<bool, ulong[]>
        OrderActivator<T>(IGrouping<bool, ulong> ordering) where T : class
        {
            return new EditorLoader<bool, ulong[]>(
                ordering.Key, ordering.ToArray());
        }

        private static bool ViewSolution<T>(EditorLoader<bool, ulong[]> _) where T : class
        {
            return _.isValid;
        }

        private static bool ConnectOutline<T>(EditorLoader<bool, ulong[]> _) where T : class
        {
            return !_.isValid;
        }

        private static ulong UnregisterReference(ulong _)
        {
            return _;
        }

        private static EditorScope<ulong, DiskType> UncheckActivity(ulong sequenceNumber, DiskType disk)
        {
            ulong? updatedSequenceNumber;
            // The updated number reported by JoinPage is discarded; the pair records the number
            // that was passed in.
            disk.JoinPage(sequenceNumber, out updatedSequenceNumber);
            return new EditorScope<ulong, DiskType>(sequenceNumber, disk);
        }

        private static ulong TestServer(EditorScope<ulong, DiskType> invocation)
        {
            return invocation.sequenceNumber;
        }

        private static DiskType ToggleQueue(EditorScope<ulong, DiskType> invocation)
        {
            return invocation.rotatedFileStatus;
        }

        private static bool BatchBuildControl(DiskType collectedDisk)
        {
            return collectedDisk.QuoteControl != null;
        }

        private static ulong PublishDisk(DiskType collectedDisk)
        {
            return collectedDisk.QuoteControl.Value;
        }

        private static bool IncreaseDisk(DiskType _)
        {
            return _.QuoteControl != null;
        }

        private static bool ShowMethod(IGrouping<bool, DiskType> group)
        {
            return !group.Key;
        }

        private static bool QuoteDockingPane(IGrouping<bool, DiskType> group)
        {
            return group.Key;
        }

        private static bool IsValidDisk(DiskType writtenDisk)
        {
            return writtenDisk.CleanComponent;
        }

        private static bool EditView(IGrouping<bool, DiskType> group)
        {
            return group.Key;
        }

        private static bool CloseDirectory(IGrouping<bool, DiskType> group)
        {
            return !group.Key;
        }

        private static ulong CheckControl(DiskType _)
        {
            return _.QuoteControl.Value;
        }

        #endregion
    }
}
