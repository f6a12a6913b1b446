/*
 * Creates function-panel label adaptors when the tile manager reports a new tile. Channel tiles
 * get two adaptors per strip they cover, and control tiles get one context adaptor. Any other tile
 * type is ignored.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;

namespace ControlSurface
{
    static class TileControlAdaptors
    {
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("TileControlAdaptors");

        public static void OnTileCreated(object sender, TileValueEventArgs e)
        {
            if (e.TileType.IsChannelTileType())
            {
                var channelArgs = e as ChanTileValueEventArgs;

                // A channel tile whose arguments lack strip details is logged as an error and gets
                // no adaptors.
                if (channelArgs == null)
                {
                    Severity.TraceEvent(TraceEventType.Error, 0,
                        "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());
                    return;
                }

                var offsets = channelArgs.StripOffset;
                // StripOffset 4 with NumStrips 3 gives strips 4 to 6; NumStrips 0 gives a last
                // strip below the first, so no adaptors are made.
                CreateChannelStripAdaptors(offsets, offsets + channelArgs.NumStrips - 1);
            }
            else if (e.TileType.IsControlTileType())
            {
                CreateControlTileAdaptor();
            }
        }

        private static void CreateChannelStripAdaptors(int firstStrip, int lastStrip)
        {
            for (var i = firstStrip; i <= lastStrip; i++)
            {
                // Two adaptors for each strip, so three strips produce six; none is kept in a
                // field here.
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Primary, i);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Primary, i);
            }
        }

        private static void CreateControlTileAdaptor()
        {
            // A single Failover adaptor at index 0 for each control tile.
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Failover, 0);
        }
    }
}
