using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib.MemoryPool;
namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Byte buffer supporting setting all bytes in a string.
    /// </summary>
    public sealed class SyncCardTxMessage : TxMessage
    {
        #region --------------Public methods-----------------
        /// <summary>
        /// Allocate a byte buffer from the memory pool.
        /// </summary>
        public static SyncCardTxMessage Allocate(byte code)
        {
            // The count is raised before the pool hands out a message, so every Allocate must be
            // matched by exactly one Return.
            Interlocked.Increment(ref outstandingCount);

            SyncCardTxMessage t = pool.Get();

            // Frame layout is start code, message code, then length, so GetMessageCode reads index
            // 1. The length byte is written as zero here and has to be filled in before sending.
            t.AddByte((byte)StartCode);
            t.AddByte(code);
            t.AddByte(0); // length placeholder

            return t;
        }

        /// <summary>
        /// Return a byte buffer to the memory pool.
        /// </summary>
        /// <remarks>
        /// This resets any state in the buffer so it is available for reuse.
        /// </remarks>
        /// <param name="message">The message to return</param>
        public static void Return(SyncCardTxMessage message)
        {
            // Freeing to the pool resets the message, so the caller must not use it after this
            // call.
            pool.Free(message);
            Interlocked.Decrement(ref outstandingCount);

            if (outstandingCount > LeakWarningThreshold)
            {
                sourceLog.TraceEvent(TraceEventType.Warning, 0,
                                     "Possible leak of " +
                                      "SyncCardTxMessages, count now {0}. Is someone not calling" +
                                      " SyncCardTxMessage.Return?",
                                     outstandingCount);
            }
            else if (outstandingCount < 0)
            {
                sourceLog.TraceEvent(TraceEventType.Error, 0, "More SyncCardTxMessages " +
                                     "returned than have been allocated. Someone is " +
                                     "returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// Valid only after Allocate has written the header bytes.
        /// </summary>
        public byte GetMessageCode()
        {
            return Buffer[1];
        }
        #endregion

        #region ------------constructors---------------
        public SyncCardTxMessage()
            : base(BufferSize, false)
        {
        }
        #endregion

        #region --------------private data-----------------
        /// <summary>
        /// Fixed frame capacity, and the single length byte caps the payload at 255 in any case.
        /// </summary>
        private const int BufferSize = 256;

        private const int LeakWarningThreshold = 16;

        public const int StartCode = 0x02;

        /// <summary>
        /// Source log for producing debug output on a per class basis.
        /// </summary>
        private static readonly SeverityTraceSource sourceLog = 
            new SeverityTraceSource("SyncCardTxMessage");

        /// <summary>
        /// Memory pool of SyncCardTxMessage objects that we can allocate and return quickly
        /// without needing to use the CLR's automatic memory management.
        /// </summary>
        private static readonly MemoryPool<SyncCardTxMessage> pool =
            new MemoryPool<SyncCardTxMessage>(true);

        // Count of SyncCardTxMessages allocated and/or held by client code.
        private static int outstandingCount;
        #endregion
    }
}
