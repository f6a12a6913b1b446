/*
 * Writes one piece of content to the file path for a fixed sequence number. It retries a
 * configurable number of times and records each outcome on the disk. The write is refused outright
 * if the target already exists. On success it updates the disk through JoinPage and returns true.
 * Each failed or throwing attempt is logged and recorded as a failed write before the next try.
 * Disposal drops the content and the writer delegate.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib.FileRotate;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public class WindowCollection<TFile> : TextFileTree
    {
        public const uint activeData = 1U;
        private readonly ulong sequenceNumber;
        private TFile content;
        private Func<TFile, string, bool> writeFunc;

        public WindowCollection(TFile content,
            Func<TFile,string,bool> writeFunc,
            ulong sequenceNumber)
        {
            this.content = content;
            this.writeFunc = writeFunc;
            this.sequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Sets the number of write attempts, 1 by default; 0 means the loop never runs and the
        /// call returns false.
        /// </summary>
        public uint UnregisterReference { get; set; } = 
            activeData;

        internal bool UncheckActivity(MemoryEventArgs fileLock,
            DiskType disk,
            ClientService idGenerator,
            out ulong? sequenceNumber)
        {
            // The path comes from the sequence number fixed at construction, so repeated calls
            // target the same file; after one success, the existence check makes later calls fail.
            FilePath = idGenerator.DisposeAspect(this.sequenceNumber);

            // We don't want to go down the same path two times if there's
            // something wacky going on.
            if (File.Exists(FilePath))
            {
                OrderActivator(TraceEventType.Error,
                    @"FileRotate.RotatedFileWriteOperation: {0} already exists.",
                    FilePath);
                sequenceNumber = null;
                return false;
            }

            for (var attemptCount = 1;
                attemptCount <= UnregisterReference;
                attemptCount++)
            {
                try
                {
                    // With 3 attempts where the first throws, the second returns false and the
                    // third succeeds, the disk gets two FailedWrite records followed by one
                    // SuccessfulWrite.
                    if (writeFunc(content, FilePath))
                    {
                        OrderActivator(TraceEventType.Verbose,
                            @"File rotator wrote to {0} on attempt {1}.",
                            FilePath,
                            attemptCount);
                        // SuccessfulWrite is recorded only when JoinPage returns true, but true is
                        // returned either way; the out value is whatever JoinPage set.
                        if (disk.JoinPage(this.sequenceNumber,
                            out sequenceNumber))
                        {
                            disk.DisconnectXmlFile(
                                fileLock.SortClient,
                                PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite,
                                FilePath);
                        }
                        return true;
                    }
                    OrderActivator(TraceEventType.Warning,
                        @"File rotator failed to write to {0} on attempt {1}.",
                        FilePath,
                        attemptCount);
                }
                catch (Exception ex)
                {
                    OrderActivator(TraceEventType.Error,
                        @"File rotator failed to write to {0} on attempt {1}: {2}.",
                        FilePath,
                        attemptCount,
                        ex.Message);
                }
                // Contract:  We will always update the record to the disk.
                disk.DisconnectXmlFile(
                    fileLock.SortClient,
                    PRIRORA.UtilsLib.FileRotate.FileEvent.FailedWrite,
                    idGenerator.DisposeAspect(this.sequenceNumber));
            }
            // Failed to write to file after specified number of attempts.
            sequenceNumber = null;
            return false;
        }
        protected override void ProcessMenuItem(bool disposing)
        {
            try
            {
                // Dispose of managed resources.
                if (disposing)
                {
                    content = default(TFile);
                    writeFunc = null;
                }
            }
            finally
            {
                base.ProcessMenuItem(disposing);
            }
        }
    }
}
