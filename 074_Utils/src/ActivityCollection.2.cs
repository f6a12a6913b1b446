using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provides logging of application events.
    /// </summary>
    /// <typeparam name="TReadFile">
    /// The type of application event. Must be a reference type, because some configurations of the trace source
    /// may pick the first event that is not <see langword="null" />.
    /// </typeparam>
    public class ActivityCollection<TReadFile> : Plugin
    {
        private Func<string, TReadFile> namesList;

        /// <summary>
        /// Constructs a new application event tracing object and initializes its properties.
        /// </summary>
        /// <param name="reader">Reads log files.</param>
        public ActivityCollection(Func<string, TReadFile> reader)
        {
            namesList = reader;
        }

        internal TReadFile AddDeployment(
            SymbolConverter generator,
            IEnumerable<EditorManager> fileStatuses,
            VectorAttribute scope,
            out ulong sequenceNumber)
        {
            PriroraAssert.Assert(generator != null, "eventSequenceNumberGeneator != null");
            PriroraAssert.Assert(fileStatuses != null, "readableFiles != null");
            PriroraAssert.Assert(scope != null, "filePathsComposer != null");

            // Statuses are tried in the order the caller supplies, skipping those without a
            // sequence number. The first successful read wins.
            foreach (EditorManager fileStatus in fileStatuses.Where(s => s.EnableToolbar.HasValue))
            {
                // FilePath is left set to the last file attempted, including one whose read
                // failed.
                FilePath = scope.RemoveToolbox(fileStatus.EnableToolbar.Value);

                SaveIcon(TraceEventType.Verbose, "File rotation attempting read from {0}.", FilePath);
                TReadFile result;
                try
                {
                    result = namesList(FilePath);
                }
                catch (Exception)
                {
                    SaveIcon(TraceEventType.Error, "File rotation failed to read from {0}.", FilePath);
                    fileStatus.BuildSymbol(generator.UncheckSymbol, FileEvent.FailedRead, FilePath);
                    continue;
                }
                fileStatus.BuildSymbol(generator.UncheckSymbol, FileEvent.SuccessfulRead, FilePath);

                // The status's sequence number is reported, not the event number from the
                // generator.
                sequenceNumber = fileStatus.EnableToolbar.Value;
                return result;
            }

            // When no file can be read, the caller gets a zero sequence number and the default
            // value of TReadFile.
            sequenceNumber = default(ulong);
            return default(TReadFile);
        }

        /// <summary>
        /// Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.
        /// </param>
        protected override void DetachMenuItem(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the reader releases whatever it captured. Calling AddDeployment
                    // after disposal throws.
                    namesList = null;
                }
            }
            finally
            {
                base.DetachMenuItem(disposing);
            }
        }
    }
}
