/*
 * Keeps one static grid of 8192 lines by 32 channels, 262,144 DriveManager objects in all, shared
 * by every caller. BatchBuildTemplate must run first because the array starts with null entries.
 * SortPlugin later resets every level to NaN without reallocating. The other methods read or write
 * one meter by line and channel, and indexes that fail a method's bounds check log a warning and
 * get a neutral default.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.MeterSlotsLib
{
    public class MenuTable
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterSlots", true);
        private const int LineCount = 8192;
        private const int ChannelCount = 32;
        private static readonly DriveManager[,] meters = new DriveManager[LineCount, ChannelCount];

        public static void BatchBuildTemplate()
        {
            for (int l = 0; l < LineCount; l++)
            {
                for (int c = 0; c < ChannelCount; c++)
                {
                    // NaN marks a meter with no signal yet, and the setter also runs the peak and
                    // overload updates once.
                    meters[l, c] = new DriveManager { SortPlugin = Double.NaN };
                }
            }
        }

        public static void SortPlugin()
        {
            for (int l = 0; l < LineCount; l++)
            {
                for (int c = 0; c < ChannelCount; c++)
                {
                    meters[l, c].SortPlugin = Double.NaN;
                }
            }
        }

        public static Double UncheckAction(int line, int channel)
        {
            if ((line < LineCount) && (channel < ChannelCount))
            {
                return meters[line, channel].SortPlugin;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Request out-of-bounds: {0}, {1}", line, channel);
            return 0;
        }

        public static Double[] ExitXmlFile(int line, int channel)
        {
            if ((line >= 0) && (channel >= 0) && (line < LineCount) && (channel < ChannelCount))
            {
                // Index 0 holds the level and index 1 the held peak. Out-of-range requests get two
                // zeros.
                var ret = new Double[2];
                ret[0] = meters[line, channel].SortPlugin;
                ret[1] = meters[line, channel].UncheckAction;
                return ret;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Request out-of-bounds: {0}, {1}", line, channel);
            return new Double[2];
        }

        public static bool SearchComponent(int line, int channel)
        {
            if ((line < LineCount) && (channel < ChannelCount))
            {
                // The flag clears only on a later write, once the overload hold has passed.
                return meters[line, channel].ExitXmlFile;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0, "Request out-of-bounds: {0}, {1}", line, channel);
            return false;
        }

        public static void UncheckRegistry(int line, int channel, double value)
        {
            if (((line >= 0) && (channel >= 0) && (line < LineCount) && (channel < ChannelCount)))
            {
                // Writing through the setter also advances this meter's peak and overload state.
                meters[line, channel].SortPlugin = value;
                return;
            }
            traceSource.TraceEvent(TraceEventType.Warning, 0,
                                   "Received out-of-bounds signal value: {0}, {1}", line, channel);
        }
    }
}
