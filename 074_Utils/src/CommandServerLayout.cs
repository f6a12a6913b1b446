/*
 * Writes one value, through a supplied writer, to the file for the sequence number given at
 * construction, retrying up to FreePath times. DisconnectStore refuses to overwrite an existing
 * file and logs each attempt. It records SuccessfulWrite or FailedWrite events on the element,
 * with partition numbers from the scheme. Disposing with the flag set drops the value and the
 * writer before the base cleanup.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public class CommandServerLayout<TCortex>
        : FileServiceServerLayout
    {
        public const uint firstId = 1;

        private TCortex rootGenerator;
        private Func<TCortex, string, bool> writeCortexFile;
        private readonly ulong userDataList;
        private uint nextReason = firstId;

        public CommandServerLayout(TCortex rootGenerator, Func<TCortex, string, bool> writeCortexFile, ulong menuItem)
        {
            this.rootGenerator = rootGenerator;
            this.writeCortexFile = writeCortexFile;
            this.userDataList = menuItem;
        }
        /// <summary>
        /// Maximum number of write attempts. It starts at firstId, and a value of 0 means
        /// DisconnectStore makes no attempt and returns false.
        /// </summary>
        public uint FreePath
        {
            get => nextReason;
            set => nextReason = value;
        }
        /// <summary>
        /// A false return or an exception from the writer counts as a failed attempt and records
        /// FailedWrite before the next try. With FreePath 3 and success on the third attempt, two
        /// FailedWrite events come before the success. The method returns true as soon as the
        /// writer succeeds, even if PrintStub reports false and no SuccessfulWrite is recorded.
        /// </summary>
        internal bool DisconnectStore(QueueSiteServerLayout scheme, ProcessOptionsServerLayout FirstClientElement, DatabaseOptionsServerLayout FirstClient, out ulong? FirstValidSequenceNumber)
        {
            FilePath = FirstClient.QuoteReference(userDataList);

            if(File.Exists(FilePath))
            {
                EditAssistant(TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", FilePath);
                FirstValidSequenceNumber = null;
                return false;
            }
            // The counter is long so the loop ends even when FreePath is uint.MaxValue; a uint
            // counter would wrap to 0 and never pass the bound.
            long i;
            for(i = firstId; i <= FreePath; i++)
            {
                try
                {
                    if(writeCortexFile(rootGenerator, FilePath))
                    {
                        EditAssistant(TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", FilePath, i);
                        if(FirstClientElement.PrintStub(userDataList, out FirstValidSequenceNumber))
                        {
                            FirstClientElement.UncheckMethod(scheme.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite, FilePath);
                        }
                        return true;
                    }
                    EditAssistant(TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", FilePath, i);
                }
                catch(Exception e)
                {
                    EditAssistant(TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", FilePath, i, e.Message);
                }
                FirstClientElement.UncheckMethod(scheme.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedWrite, FirstClient.QuoteReference(userDataList));
            }
            FirstValidSequenceNumber = null;
            return false;
        }
        protected override void ConnectProject(bool rejectIntegratedSerializer)
        {
            try
            {
                if(rejectIntegratedSerializer)
                {
                    this.rootGenerator = default;
                    writeCortexFile = null;
                }
            }
            finally { base.ConnectProject(rejectIntegratedSerializer); }
        }
    }
}
