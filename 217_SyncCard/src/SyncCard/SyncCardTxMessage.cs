/*
 * Hands out pooled Tx message buffers. Get takes one from a shared static pool, writes a
 * three-byte header of ID 2, the device address and a zero counter, and counts it as outstanding.
 * Return puts it back, lowers the count and traces a warning above 16 outstanding or an error
 * below zero, so each Get needs one matching Return.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SyncCard
{
    /// <summary>
    /// A Tx message received by the sync card.
    /// Objects of this type are allocated during file processing and then returned after the message needn't be used anymore.
    /// POOLED
    /// </summary>
    public sealed class SyncCardTxMessage : EmulatorEventArgsServerLayout
    {
        /// <summary>
        /// Position of the counter byte, which Get writes third, after the ID and the device
        /// address.
        /// </summary>
        public const int CounterIndex = 2;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCard.TxMessage", true);


        private static readonly SolutionListServerLayout<SyncCardTxMessage> pool = new SolutionListServerLayout<SyncCardTxMessage>();

        /// <summary>
        /// Net count of Gets minus Returns, changed only through Interlocked increments and
        /// decrements.
        /// </summary>
        private static int outstandingCount;



        public SyncCardTxMessage()
            : base(256, false)
        {
        }

        public static SyncCardTxMessage Get(byte deviceAddress)
        {
            Interlocked.Increment(ref outstandingCount);

            SyncCardTxMessage buf = pool.SearchPartition();

            buf.ListDeployment((byte)2); //ID
            buf.ListDeployment(deviceAddress);
            buf.ListDeployment((byte)0); //Counter

            return buf;
        }

        public static void Return(SyncCardTxMessage message)
        {
            pool.DeployIcon(message);
            Interlocked.Decrement(ref outstandingCount);

            if (outstandingCount > 16)
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Possible leak of SyncCardTxMessages, count now {0}. Is someone not calling SyncCardTxMessage.Return?", outstandingCount);
            else if (outstandingCount < 0)
                traceSource.TraceEvent(TraceEventType.Error, 0, "More SyncCardTxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
        }


    }
}
