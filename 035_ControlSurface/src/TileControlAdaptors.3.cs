/*
 * Adds function panel label adaptors when the tile manager reports a new tile. Channel tiles get
 * two adaptors for each strip they cover, control tiles get one context adaptor, and other tile
 * types get none.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.FrontPanel.Shared;

namespace ControlSurface
{
    static class TileControlAdaptors
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileControlAdaptors");

        public static void ReplacePage(object sender, TileValueEventArgs e)
        {
            if (e.TileType.IsChannelTileType())
            {
                // A channel tile whose args are not ChanTileValueEventArgs is traced as an error
                // and skipped.
                ChanTileValueEventArgs chanArgs = (e as ChanTileValueEventArgs);
                if (chanArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());
                    return;
                }

                int first = chanArgs.StripOffset;
                // The last strip is inclusive: StripOffset 8 with NumStrips 8 gives strips 8 to
                // 15. NumStrips 0 puts last below first, so no adaptors are added.
                int second = first + chanArgs.NumStrips - 1;
                AddChannelStripAdaptors(first, second);
            }
            else if (e.TileType.IsControlTileType())
            {
                AddControlTileAdaptors();
            }
        }

        private static void AddChannelStripAdaptors(int firstStrip, int lastStrip)
        {
            for (int i = firstStrip; i <= lastStrip; i++)
            {
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Targeted, i);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Targeted, i);
            }
        }

        private static void AddControlTileAdaptors()
        {
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Primary, 0);
        }
    }
}
