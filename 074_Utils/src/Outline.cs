/*
 * One write operation: hands the item to the writer with the path the store gives for this
 * operation's own sequence number, retrying up to UnregisterImage times. It refuses to overwrite
 * an existing file, records every failed attempt as FailedWrite on the editor, and on success
 * moves the editor to the new sequence number, reporting the number it replaced.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public class Outline<T> : BookmarkDictionary
    {
        public const uint pathID = 1;

        internal bool TestComponent(ToolboxToken sequence, ComponentEditor editor, RegistryStack store, out ulong? replaced)
        {
            FilePath = store.CloneDevice(sequenceNumber);
            if (File.Exists(FilePath))
            {
                PrintComponent(System.Diagnostics.TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", FilePath);
                replaced = null;
                return false;
            }
            // With the default of pathID one attempt is made; a value of zero skips the loop and
            // returns false without writing.
            for (var idx = 1; idx <= UnregisterImage; ++idx)
            {
                try
                {
                    if (writer(item, FilePath))
                    {
                        PrintComponent(System.Diagnostics.TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", FilePath, idx);
                        // SuccessfulWrite is recorded only when the editor's number actually
                        // changed; replaced then holds the previous number, which is null for an
                        // editor that had none.
                        if (editor.DeployAddin(sequenceNumber, out replaced))
                            editor.ToggleImage(sequence.SelectPartition, FileEvent.SuccessfulWrite, FilePath);
                        return true;
                    }
                    PrintComponent(System.Diagnostics.TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", FilePath, idx);
                }
                catch (Exception ex)
                {
                    PrintComponent(System.Diagnostics.TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", FilePath, idx, ex.Message);
                }
                // Reached after a false result or an exception, so each failed attempt leaves one
                // FailedWrite entry with a fresh number from the shared counter.
                editor.ToggleImage(sequence.SelectPartition, FileEvent.FailedWrite, store.CloneDevice(sequenceNumber));
            }
            replaced = null;
            return false;
        }

        public uint UnregisterImage
        {
            get
            {
                return attempts;
            }
            set
            {
                attempts = value;
            }
        }

        public Outline(T item, Func<T, string, bool> writer, ulong sequenceNumber)
        {
            this.item = item;
            this.writer = writer;
            this.sequenceNumber = sequenceNumber;
        }

        private T item;
        private Func<T, string, bool> writer;
        private readonly ulong sequenceNumber;
        private uint attempts = pathID;

        protected override void InsertServer(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    item = default(T);
                    writer = null;
                }
            }
            finally
            {
                base.InsertServer(disposing);
            }
        }
    }
}
