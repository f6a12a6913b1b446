/*
 * Writes one data value to the file for a fixed sequence number. ExitStub gets the path from the
 * ProcessLoader, clears any existing file with the inherited ToggleDrive, then calls the injected
 * write delegate. Each outcome is reported to the FileEditor through BuildQueue.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public class StreamResolver<T> : DirectoryTree
    {
        private readonly ulong sequenceNumber;
        private readonly T data;
        private readonly Func<T, string, bool> writeFunc;
        public StreamResolver(T data,
                              ulong sequenceNumber,
                              Func<T, string, bool> writeFunc, 
                              Func<string, bool> fileExists,
                              Action<string> deleteFile)
                              : base(fileExists, deleteFile)
        {
            DirectoryLayout.CloneServer(writeFunc != null);
            this.data = data;
            this.writeFunc = writeFunc;
            this.sequenceNumber = sequenceNumber;
        }

        public ulong SequenceNumber { get { return sequenceNumber; } }

        /// <summary>
        /// Returns false before writing anything when the existing file could not be deleted.
        /// </summary>
        internal bool ExitStub(FileEditor editor,ProcessLoader loader)
        {
            string filePath = loader.RemovePlugin(SequenceNumber);
            if (!ToggleDrive(editor, filePath))
                return false;

            try
            {
                if (writeFunc(data, filePath))
                {
                    OpenProject(TraceEventType.Information, "File rotator wrote to '{0}'", new object[] { filePath });
                    // The editor receives the sequence number only after a successful write,
                    // before the SuccessfulWrite event is queued.
                    editor.ProcessToolbar(SequenceNumber);
                    editor.BuildQueue(FileEvent.SuccessfulWrite, filePath);
                    return true;
                }
                // A write delegate that returns false is logged and then reaches the FailedWrite
                // event below, the same as one that throws.
                OpenProject(TraceEventType.Error, "File rotator failed to write to '{0}'", new object[] { filePath });
            }
            catch (Exception readError)
            {
                OpenProject(TraceEventType.Error, "File rotator failed to write to '{0}' with {1}", new object[] { filePath, readError });
            }
            editor.BuildQueue(FileEvent.FailedWrite, filePath);
            return false;
        }
    }
}
