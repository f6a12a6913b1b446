/*
 * Reads a value back from the first usable slot: it walks the editors that hold a sequence number,
 * in the given order, resolving each number to a path and calling the reader. A reader exception
 * records FailedRead on that editor and moves on; the first success records SuccessfulRead and
 * returns the value with its sequence number.
 */
using System.Diagnostics;
using System;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public class RegistryScope<T> : BookmarkDictionary
    {
        public RegistryScope(Func<string, T> reader)
        {
            this.reader = reader;
        }

        internal T ReplaceResource(ToolboxToken sequence, System.Collections.Generic.IEnumerable<ComponentEditor> editors, RegistryStack store, out ulong sequenceNumber)
        {
            foreach (var written in editors.Where(editor => editor.CheckPartition.HasValue))
            {
                FilePath = store.CloneDevice(written.CheckPartition.Value);
                PrintComponent(TraceEventType.Information, "File rotation attempting read from {0}.", FilePath);
                T ret;
                try
                {
                    // Any result that does not throw counts as success, including null.
                    ret = reader(FilePath);
                }
                catch (Exception)
                {
                    PrintComponent(TraceEventType.Error, "File rotation failed to read from {0}.", FilePath);
                    // This entry makes the editor's CopyComponent true until a later successful
                    // write, so ToolbarToken.SelectDomain skips it afterwards.
                    written.ToggleImage(sequence.SelectPartition, FileEvent.FailedRead, FilePath);
                    continue;
                }
                written.ToggleImage(sequence.SelectPartition, FileEvent.SuccessfulRead, FilePath);
                sequenceNumber = written.CheckPartition.Value;
                return ret;
            }
            // No editor had a number or none could be read: zero and default(T) signal failure.
            sequenceNumber = 0;
            return default(T);
        }

        protected override void InsertServer(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    reader = null;
                }
            }
            finally
            {
                base.InsertServer(disposing);
            }
        }
        private Func<string, T> reader;
    }
}
