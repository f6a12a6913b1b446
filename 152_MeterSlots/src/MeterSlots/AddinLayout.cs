/*
 * Keeps a fixed 8192 by 32 grid of ContextSite slots, so that one signal value, its held peak and
 * its overload flag are kept for each pair of indices. OrderDisk must run first, because it
 * creates every slot object. CloseConfig writes signals. AttachAssistant, DisconnectServer and
 * AttachContext read them back. RebuildStore resets every signal to NaN. A request outside the
 * grid is traced as an error and gets a default result.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.MeterSlotsLib
{

    public class AddinLayout
    {

        /// <summary>
        /// Error trace used by every out-of-range request in this class.
        /// </summary>
        private static SeverityTraceSource trace = new SeverityTraceSource("MeterSlots", true);

        private const int maxIndexI = 8192;
        private const int maxIndexJ = 32;

        /// <summary>
        /// Holds only null references until OrderDisk fills it, so reads or writes made earlier
        /// fail on a null slot.
        /// </summary>
        private static ContextSite[,] slots = new ContextSite[maxIndexI, maxIndexJ];

        public static void OrderDisk()
        {
            for (int i = 0; i < maxIndexI; i++)
            {
                for (int j = 0; j < maxIndexJ; j++)
                {
                    slots[i, j] = new ContextSite();
                    // Assigning through the setter also runs the slot's peak and overload updates.
                    slots[i, j].RebuildStore = double.NaN;
                }    
            }
        }

        public static void RebuildStore()
        {
            for (int i = 0; i < maxIndexI; i++)
            {
                for (int j = 0; j < maxIndexJ; j++)
                {
                    // Goes through the same setter as CloseConfig, so each reset also passes NaN
                    // through the peak and overload logic.
                    slots[i, j].RebuildStore = double.NaN;
                }
            }
        }

        public static double AttachAssistant(int index_i, int index_j)
        {
            if (index_i < maxIndexI && index_j < maxIndexJ)
                return slots[index_i, index_j].RebuildStore;
            trace.TraceEvent(TraceEventType.Error, 0, "Request out-of-bounds: {0}, {1}", index_i, index_j);
            // An out-of-range request returns 0, which callers cannot tell apart from a real zero
            // signal.
            return 0;
        }

        public static double[] DisconnectServer(int index_i, int index_j)
        {
            if (index_i < maxIndexI && index_j < maxIndexJ)
                return new double[2]{slots[index_i, index_j].RebuildStore, slots[index_i, index_j].AttachAssistant};
            trace.TraceEvent(TraceEventType.Error, 0, "Request out-of-bounds: {0}, {1}", index_i, index_j);
            // A fresh double[2] is {0, 0}.
            return new double[2];
        }

        /// <summary>
        /// Returns the slot's overload flag, which ContextSite keeps set for the overload hold time
        /// after a signal of 1 or more.
        /// </summary>
        public static bool AttachContext(int index_i, int index_j)
        {
            if (index_i < maxIndexI && index_j < maxIndexJ)
                return slots[index_i, index_j].DisconnectServer;
            trace.TraceEvent(TraceEventType.Error, 0, "Request out-of-bounds: {0}, {1}", index_i, index_j);
            return false;
        }

        public static void CloseConfig(int index_i, int index_j, double signal)
        {
            // Writing the signal runs the slot's peak and overload bookkeeping as a side effect of
            // the setter.
            if (index_i < maxIndexI && index_j < maxIndexJ)
                slots[index_i, index_j].RebuildStore = signal;
            else
                trace.TraceEvent(TraceEventType.Error, 0, "Received out-of-bounds signal value: {0}, {1}", index_i, index_j);
        }
    }
}
