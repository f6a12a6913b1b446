/*
 * Reads data through an injected read delegate, trying in the given order each FileEditor that has
 * a current sequence number. The ProcessLoader turns that number into a path, and every read
 * attempt is reported to its editor through BuildQueue. The first successful read ends the search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public class FileFactory<T> : DirectoryTree
    {
        private readonly Func<string, T> readFunc;

        public FileFactory(Func<string, T> readFile, Func<string, bool> fileExists, Action<string> deleteFile)
            : base(fileExists, deleteFile)
        {
            readFunc = readFile;
        }
        /// <summary>
        /// On success, sequenceNumber and readPath describe the file that was read. If every read
        /// fails or no editor has a sequence number, they are 0 and empty and the result is
        /// default(T).
        /// </summary>
        internal T AddConnection
            (IEnumerable<FileEditor> editors, ProcessLoader loader, out ulong sequenceNumber, out string readPath)
        {
            foreach (FileEditor eventTriplet in editors.Where(v => v.CurrentSequenceNumber.HasValue))
            {
                string filePath = loader.RemovePlugin(eventTriplet.CurrentSequenceNumber.Value);
                OpenProject(TraceEventType.Verbose, "File rotation attempting read from '{0}'", new object[] { filePath });
                try
                {
                    T pendingRead = this.readFunc(filePath);
                    eventTriplet.BuildQueue(FileEvent.SuccessfulRead, filePath);
                    sequenceNumber = eventTriplet.CurrentSequenceNumber.Value;
                    readPath = filePath;
                    return pendingRead;
                }
                catch (Exception readError)
                {
                    OpenProject(TraceEventType.Error, "File rotation failed to read from '{0}' with {1}", new object[] { filePath, readError });
                    eventTriplet.BuildQueue(FileEvent.FailedRead, filePath);
                }
            }
            sequenceNumber = 0;
            readPath = string.Empty;
            return default(T);
        }
    }
}
