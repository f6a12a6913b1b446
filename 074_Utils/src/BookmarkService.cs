/*
 * Reads a file from the first disk entry that can supply it, trying disks in the given order and
 * recording each read outcome on that disk. For each disk, ViewSolution builds a path from the
 * disk's sequence number and calls the injected reader. If the reader throws, a failed read is
 * recorded and the next disk is tried. The first successful read is recorded and returned with
 * that sequence number. The inherited FilePath holds the path of the last attempt. Disposal drops
 * the reader delegate before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public class BookmarkService<TFile> : TextFileTree
    {
        private Func<string, TFile> checkpoint;

        public BookmarkService(Func<string, TFile> readFunc)
        {
            this.checkpoint = readFunc;
        }

        internal TFile
        ViewSolution(MemoryEventArgs fileLock,
            IEnumerable<DiskType> sequentialAcceptedDisks,
            ClientService idGenerator,
            out ulong sequenceNumber)
        {
            // Disks with no sequence number are skipped, since no path can be built for them.
            foreach (var disk in sequentialAcceptedDisks.Where(ConnectOutline))
            {
                FilePath = idGenerator.DisposeAspect(disk.QuoteControl.Value);

                OrderActivator(TraceEventType.Information,
                    @"File rotation attempting read from {0}.",
                    FilePath);
                TFile temp;
                try
                {
                    temp = checkpoint(FilePath);
                }
                catch (Exception)
                {
                    OrderActivator(TraceEventType.Error,
                        @"File rotation failed to read from {0}.",
                        FilePath);
                    disk.DisconnectXmlFile(
                        fileLock.SortClient,
                        PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead,
                        FilePath);
                    continue;
                }
                disk.DisconnectXmlFile(
                    fileLock.SortClient,
                    PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead,
                    FilePath);
                sequenceNumber = disk.QuoteControl.Value;
                return temp;
            }
            // Reached when the sequence is empty or every read threw, so callers get 0 and
            // default(TFile), which is null for a reference type.
            sequenceNumber = 0;
            return default(TFile);
        }

        protected override void ProcessMenuItem(bool disposing)
        {
            try
            {
                // Dispose of managed resources.
                if (disposing)
                {
                    checkpoint = null;
                }
            }
            finally
            {
                base.ProcessMenuItem(disposing);
            }
        }

        private static bool ConnectOutline(DiskType _)
        {
            return _.QuoteControl.HasValue;
        }
    }
}
