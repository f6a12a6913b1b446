/*
 * Returns the first file that reads successfully, trying the ViewQueue items in the order the
 * caller gives them. Items without a sequence number are skipped. Each file name comes from the
 * formatter, and each failed read is logged and recorded as FailedRead before the next item is
 * tried. The first success records SuccessfulRead, reports its sequence number and file name, and
 * returns the value read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public class ToolbarCollection<T> : SymbolScope
    {
        private readonly Func<string, T> readFunc;

        public ToolbarCollection(Func<string, T> readFunc, Func<string, bool> fileExistsFunc, Action<string> deleteFileFunc)
            : base(fileExistsFunc, deleteFileFunc)
        {
            this.readFunc = readFunc;
        }

        internal T SortForm(IEnumerable<ViewQueue> formats,
            TreeNodeDictionary formatter, out ulong nextSeqNo, out string nextFile)
        {
            // Iteration order sets priority, so callers pass the items pre-sorted.
            foreach (var logInfo in from info in formats
                                    where info.CurrentSequenceNumber.HasValue
                                    select info)
            {
                string fileName = formatter.ChangeCondition(
                    logInfo.CurrentSequenceNumber.Value);
                this.ExitMethod(TraceEventType.Verbose, "File rotation attempting read from '{0}'", fileName);
                try
                {
                    var log = this.readFunc.Invoke(fileName);
                    logInfo.CloseDirectory(FileEvent.SuccessfulRead, fileName);
                    // These outputs let the caller continue the sequence from the file just read.
                    nextSeqNo = logInfo.CurrentSequenceNumber.Value;
                    nextFile = fileName;
                    return log;
                }
                catch (Exception ex)
                {
                    this.ExitMethod(TraceEventType.Error, "File rotation failed to read from '{0}' with {1}", fileName, ex);
                    logInfo.CloseDirectory(FileEvent.FailedRead, fileName);
                }
            }
            // These are the "nothing read" outputs. A successful read of sequence number 0 also
            // yields 0, so nextSeqNo alone does not separate the cases.
            nextSeqNo = 0ul;
            nextFile = string.Empty;
            return default(T);
        }
    }
}
