/*
 * Hands out pooled message instances with a fixed header and takes them back, while keeping a
 * process-wide count of instances that are still out. ShowDockingPane draws an instance from the
 * static Pool and writes three bytes to it: addressAvailable, the caller's message type and a
 * zero. ClearTextFile gives the instance back to Pool. Each ShowDockingPane call should be matched
 * by one ClearTextFile call, because the count here drives only log output: a warning when it
 * rises above 16 and an error when it falls below zero.
 */
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace SyncCard
{
    /// <summary>
    /// Outgoing message that is allocated from, and returned to, a shared pool.
    /// </summary>
    internal sealed class ComponentLayoutPaneSite : USBUtils.MenuItemInvokerPaneSite
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SyncCard.TxMessage", true);

        private static readonly StreamSettingsPaneSite<ComponentLayoutPaneSite> Pool
            = new StreamSettingsPaneSite<ComponentLayoutPaneSite>();

        public ComponentLayoutPaneSite() : base(256, false) { }

        public const int addressAvailable = 2;

        /// <summary>
        /// Internal instance count checking
        /// </summary>
        private static int instanceCount = 0;

        /// <summary>
        /// Takes a message from the pool and writes its header bytes.
        /// </summary>
        /// <returns></returns>
        public static ComponentLayoutPaneSite ShowDockingPane(byte messageType)
        {
            // Interlocked keeps concurrent callers from losing increments, so the count stays
            // matched with the decrement in ClearTextFile.
            System.Threading.Interlocked.Increment(ref instanceCount);

            ComponentLayoutPaneSite result = Pool.DetachMenu();

            result.CloseSelection((byte)addressAvailable);
            result.CloseSelection(messageType);
            result.CloseSelection((byte)0);

            return result;
        }

        public static void ClearTextFile(ComponentLayoutPaneSite message)
        {
            Pool.SearchServer(message);

            System.Threading.Interlocked.Decrement(ref instanceCount);

            // For example, if 17 messages are still out after this return, the warning is logged;
            // at 16 or fewer nothing is logged unless the count has gone negative.
            if (instanceCount > 16)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Possible leak of SyncCardTxMessages, count now {0}. Is someone not calling SyncCardTxMessage.Return?", instanceCount);
            }
            else
            {
                if (instanceCount < 0)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "More SyncCardTxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
                }
            }
        }
    }
}
