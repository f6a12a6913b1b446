/*
 * Extension helpers over sequence numbers and Stream objects. LoadCommand probes each numbered
 * path with a caller-supplied reader and splits the numbers by whether the read worked, tracing
 * failures. PublishProject pairs numbers with streams into a lookup. The public methods filter and
 * reorder Stream sequences by their optional number (ListView), their UpdateDirectory flag, or a
 * successful-read record, all returning lazy LINQ results.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class MemoryProvider
    {
        /// <summary>
        /// Numbers whose read throws or returns null land in unreadable, the rest in readable;
        /// either array is empty when no number has that outcome. Each path is read once, in the
        /// order paths.LoadCommand yields them.
        /// </summary>
        internal static void LoadCommand<T>(this TeltanexSet paths, TraceSource trace, Func<string, T> reader, out ulong[] readable, out ulong[] unreadable) where T : class
        {
            RegistryInvoker<bool, ulong[]>[] groups = paths.LoadCommand.GroupBy(number => TryRead(paths.CleanEditor(number), trace, reader))
                .Select(group => new RegistryInvoker<bool, ulong[]>(group.Key, group.ToArray())).ToArray();
            RegistryInvoker<bool, ulong[]> valid = groups.FirstOrDefault(group => group.isValid);
            readable = valid != null ? valid.sequenceNumbers : new ulong[0];
            RegistryInvoker<bool, ulong[]> invalid = groups.FirstOrDefault(group => !group.isValid);
            unreadable = invalid != null ? invalid.sequenceNumbers : new ulong[0];
        }

        private static bool TryRead<T>(string path, TraceSource trace, Func<string, T> reader) where T : class
        {
            try
            {
                // A null result counts as a failed read but, unlike an exception, writes no
                // warning.
                return reader(path) != null;
            }
            catch (Exception)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", path);
                return false;
            }
        }

        internal static System.Collections.Generic.Dictionary<ulong, Stream> PublishProject(this System.Collections.Generic.IEnumerable<Stream> streams, ulong[] sequenceNumbers)
        {
            // Numbers are paired highest first with streams in their given order, and Zip stops at
            // the shorter side; e.g. numbers {3, 7, 5} with streams A, B give {7: A, 5: B}.
            // Duplicate numbers make ToDictionary throw.
            return sequenceNumbers.OrderByDescending(number => number).Zip(streams, (number, stream) =>
            {
                ulong? assigned;
                stream.CleanFunction(number, out assigned);
                return new
                {
                    number, stream
                };
            }).ToDictionary(pair => pair.number, pair => pair.stream);
        }

        /// <summary>
        ///     Shortcut for streams.Where(stream => stream.ListView.HasValue).OrderByDescending(stream => stream.ListView)
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Stream> ListView(this System.Collections.Generic.IEnumerable<Stream> streams)
        {
            // OrderByDescending is stable, so streams with equal numbers keep their input order.
            return streams.Where(stream => stream.ListView.HasValue).OrderByDescending(stream => stream.ListView);
        }

        /// <summary>
        ///     Returns the streams without a sequence number first, then the flagged numbered streams, then the remaining
        ///     numbered streams in ascending sequence-number order.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Stream> CleanFunction(this System.Collections.Generic.IEnumerable<Stream> streams)
        {
            // As an iterator, nothing is grouped until the result is first enumerated, and each
            // new enumeration regroups the source.
            IGrouping<bool, Stream>[] byNumber = streams.GroupBy(item => item.ListView.HasValue).ToArray();
            IGrouping<bool, Stream> unnumbered = byNumber.FirstOrDefault(group => !group.Key);
            if (unnumbered != null)
            {
                foreach (Stream stream in unnumbered)
                    yield return stream;
            }
            IGrouping<bool, Stream> numbered = byNumber.FirstOrDefault(group => group.Key);
            if (numbered == null)
                yield break;
            // Flagged streams keep their input order; only the unflagged ones are sorted below.
            IGrouping<bool, Stream>[] byFlag = numbered.GroupBy(item => item.UpdateDirectory).ToArray();
            IGrouping<bool, Stream> flagged = byFlag.FirstOrDefault(group => group.Key);
            if (flagged != null)
            {
                foreach (Stream stream in flagged)
                    yield return stream;
            }
            IGrouping<bool, Stream> unflagged = byFlag.FirstOrDefault(group => !group.Key);
            if (unflagged != null)
            {
                foreach (Stream stream in unflagged.OrderBy(item => item.ListView.Value))
                    yield return stream;
            }
        }

        public static System.Collections.Generic.IEnumerable<Stream> JoinMemory(this System.Collections.Generic.IEnumerable<Stream> streams)
        {
            // Streams whose SuccessfulRead lookup returns null are dropped; the rest are ordered
            // ascending by that result's CleanFunction value.
            return streams.Select(stream => new
            {
                readEvent = stream.JoinMemory.CleanFunction(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead), stream
            }).Where(item => item.readEvent != null).OrderBy(item => item.readEvent.CleanFunction).Select(item => item.stream);
        }
    }
}
