/*
 * Extension helpers for rotation bookkeeping. One splits the IDs listed by a
 * FunctionTypeStubLoader into readable and unreadable sets by attempting a read of each path.
 * Another keys file records by the highest candidate rotation numbers. Two more filter and reorder
 * file record sequences without evaluating them until they are enumerated.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.UtilsLib.FileRotate;

    public static class RegistryAttributeStubLoader
    {
        /// <summary>
        /// GroupBy computes each key once, so each path is read once. There are at most two groups,
        /// true and false, and whichever is absent yields an empty array.
        /// </summary>
        internal static void HideMethod<T>(this FunctionTypeStubLoader fileRotateSettings, TraceSource traceSource, Func<string, T> readAttempt, out ulong[] children, out ulong[] removeFiles) where T : class
        {
            var readGroups = fileRotateSettings.LoadControl.GroupBy(fileID => RegistryAttributeStubLoader.ExtractBuilder(fileRotateSettings.QuoteOptions(fileID), traceSource, readAttempt)).Select(grp => new LineProviderStubLoader<bool, ulong[]>(grp.Key, grp.ToArray())).ToArray();
            LineProviderStubLoader<bool, ulong[]> read = readGroups.FirstOrDefault(grp => grp.isValid);
            children = read != null ? read.sequenceNumbers : new ulong[0];
            LineProviderStubLoader<bool, ulong[]> remove = readGroups.FirstOrDefault(grp => !grp.isValid);
            removeFiles = remove != null ? remove.sequenceNumbers : new ulong[0];
        }

        /// <summary>
        /// A null result counts as unreadable without a trace; only a thrown exception is traced as
        /// a warning.
        /// </summary>
        private static bool ExtractBuilder<T>(string path, TraceSource traceSource, Func<string, T> readAttempt) where T : class
        {
            try
            {
                return readAttempt(path) != null;
            }
            catch (Exception)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", path);
                return false;
            }
        }

        /// <summary>
        /// Candidates go highest first against files in collection order, and Zip stops at the
        /// shorter input: candidates 3, 7, 5 with files a, b give 7→a and 5→b. A duplicate among
        /// the paired candidates makes ToDictionary throw.
        /// </summary>
        internal static Dictionary<ulong, BitmapInvokerStubLoader> DisposeDirectory(this IEnumerable<BitmapInvokerStubLoader> logFileCollection, ulong[] rotationNumberCandidates)
        {
            var candidates = rotationNumberCandidates.OrderByDescending(candidate => candidate);
            var keyedLogs = candidates.Zip(logFileCollection, (rotationNumber, logFile) => RegistryAttributeStubLoader.KeyLogFile(rotationNumber, logFile));
            var keyedLogDictionary = keyedLogs.ToDictionary(keyed => keyed.sequenceNumber, keyed => keyed.rotatedFileStatus);
            return keyedLogDictionary;
        }

        public static IEnumerable<BitmapInvokerStubLoader> ProcessNetwork(this IEnumerable<BitmapInvokerStubLoader> logFileCollection)
        {
            return logFileCollection.Where(hasValue => hasValue.JoinAspect.HasValue).OrderByDescending(file => file.JoinAspect.Value);
        }

        public static IEnumerable<BitmapInvokerStubLoader> SelectMenu(this IEnumerable<BitmapInvokerStubLoader> logFileCollection)
        {
            // Files whose SortForm lookup for SuccessfulRead returns null are dropped; the rest
            // are ordered ascending by that event's UnregisterEditor value.
            var filesFailedParse = logFileCollection.Select(fs => new AddinResolverStubLoader<QueueLoaderStubLoader, BitmapInvokerStubLoader>(fs.InsertPane.SortForm(FileEvent.SuccessfulRead), fs)).Where(wf => wf.readEvent != null).OrderBy(wf => wf.readEvent.UnregisterEditor).Select(wf => wf.fs);
            return filesFailedParse;
        }

        private static ToolbarOptionsStubLoader<ulong, BitmapInvokerStubLoader> KeyLogFile(ulong rotationNumber, BitmapInvokerStubLoader logFile)
        {
            ulong? previousNumber;
            // The return value and previousNumber are discarded; the file record is keyed by
            // rotationNumber whatever the call returns.
            logFile.UnregisterEditor(rotationNumber, out previousNumber);
            return new ToolbarOptionsStubLoader<ulong, BitmapInvokerStubLoader>(rotationNumber, logFile);
        }
    }
}
