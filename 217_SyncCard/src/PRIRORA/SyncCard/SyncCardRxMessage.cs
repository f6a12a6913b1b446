using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib.MemoryPool;
namespace PRIRORA.SyncCard
{
    /// <summary>
    // Byte buffer supporting setting all bytes in a string.
    /// </summary>
    public sealed class SyncCardRxMessage : RxMessage
    {
        #region --------------Public methods-----------------
        /// <summary>
        /// Allocate a byte buffer from the memory pool.
        /// </summary>
        public static SyncCardRxMessage Allocate()
        {
            // The count is raised before the pool hands out a message, so every Allocate must be
            // matched by exactly one Return or the leak warning will fire.
            Interlocked.Increment(ref outstandingCount);

            var t = pool.Get();

            return t;
        }

        /// <summary>
        /// Return a byte buffer to the memory pool.
        /// </summary>
        /// <remarks>
        /// This resets any state in the buffer so it is available for reuse.
        /// </remarks>
        /// <param name="message">The message to return</param>
        public static void Return(SyncCardRxMessage message)
        {
            // Freeing to the pool resets the message, so the caller must not touch it after this
            // call.
            pool.Free(message);
            Interlocked.Decrement(ref outstandingCount);

            // The count is read again without Interlocked, so under concurrent returns the logged
            // value is only approximate.
            if (outstandingCount > LeakWarningThreshold)
            {
                sourceLog.TraceEvent(TraceEventType.Warning, 0, "Possible leak of " + 
                                     "SyncCardRxMessages, count now {0}. Is someone not calling SyncCardRxMessage.Return?", 
                                     outstandingCount);
            }
            else if (outstandingCount < 0)
            {
                sourceLog.TraceEvent(TraceEventType.Error, 0,
                                     "More SyncCardRxMessages returned than have been allocated. Someone is " +
                                     "returning messages they have not allocated.");
            }
        }
        public SyncCardRxMessage()
            : base(3u, 252, 1, 2)
        {
        }
        #endregion

        #region --------------Private methods-----------------
        #endregion

        #region --------------private data-----------------
        /// <summary>
        /// More than this many messages outstanding at once is treated as a likely missing Return.
        /// </summary>
        private const int LeakWarningThreshold = 16;

        /// <summary>
        /// Source log for producing debug output on a per class basis.
        /// </summary>
        private static readonly SeverityTraceSource sourceLog = 
            new SeverityTraceSource("SyncCardRxMessage");

        /// <summary>
        /// Memory pool of SyncCardRxMessage objects that we can allocate and return quickly
        /// without needing to use the CLR's automatic memory management.
        /// </summary>
        private static readonly MemoryPool<SyncCardRxMessage> pool =
            new MemoryPool<SyncCardRxMessage>(true);


        // Count of SyncCardRxMessages allocated and/or held by client code.
        private static int outstandingCount;

        /// <summary>
        /// The checksum is the byte-wise sum of header and payload, wrapping modulo 256; for
        /// example header bytes 0x02, 0x10 and payload 0xF0 give 0x02. The received checksum is the
        /// byte just after the payload, so the payload buffer must hold PayloadLength + 1 bytes.
        /// </summary>
        public bool CheckCrc(out byte calcCrc, out byte gotCrc)
        {
            calcCrc = 0;
            for (int i = 0; i < HeaderLength; i++)
            {
                calcCrc = (byte) (calcCrc + HeaderBuffer[i]);
            }

            for (int i = 0; i < PayloadLength; i++)
            {
                calcCrc = (byte)(calcCrc + PayloadBuffer[i]);
            }

            gotCrc = PayloadBuffer[PayloadLength];
            return calcCrc == gotCrc;
        }
        #endregion
    }
}
