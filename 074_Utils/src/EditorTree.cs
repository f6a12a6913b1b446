using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Writes one item to the file for a fixed sequence number, deleting any existing file of that
    /// name first.
    /// </summary>
    public class EditorTree<T> : SymbolScope
    {
        private readonly ulong sequenceNumber;

        private readonly T item;

        private readonly Func<T, string, bool> writeFunc;

        public EditorTree(T item, ulong sequenceNumber, Func<T,
            string, bool> writeFunc, Func<string, bool> fileExistsFunc, Action<string> deleteFileFunc)
            : base(fileExistsFunc, deleteFileFunc)
        {
            // The write callback is required; the delete and existence callbacks are not checked
            // here.
            NetworkInvoker.ExitContext(writeFunc != null);
            this.item = item;
            this.writeFunc = writeFunc;
            this.sequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Sequence number of this write
        /// </summary>
        public ulong SequenceNumber => this.sequenceNumber;

        /// <summary>
        /// Write the item to the file for this sequence number. Return whether the write succeeded
        /// </summary>
        internal bool SelectForm(ViewQueue info, TreeNodeDictionary formatter)
        {
            string fileName = formatter.ChangeCondition(this.SequenceNumber);
            // Delete the file first if it already exists; give up if that fails
            if (!this.FormatFile(info, fileName))
                return false;
            try
            {
                // Successful write
                if (this.writeFunc(this.item, fileName))
                {
                    this.ExitMethod(TraceEventType.Information, "File rotator wrote to '{0}'", fileName);
                    // The item's sequence number is updated only after the write succeeded, so a
                    // failed write leaves it unchanged.
                    info.ExitContext(this.SequenceNumber);
                    info.CloseDirectory(FileEvent.SuccessfulWrite, fileName);
                    return true;
                }
                // A write callback returning false is handled like an exception: logged, then
                // recorded as a failed write below.
                this.ExitMethod(TraceEventType.Error, "File rotator failed to write to '{0}'", fileName);
            }
            catch (Exception ex)
            {
                this.ExitMethod(TraceEventType.Error, "File rotator failed to write to '{0}' with {1}", fileName, ex);
            }
            // fail to write
            info.CloseDirectory(FileEvent.FailedWrite, fileName);
            return false;
        }
    }
}
