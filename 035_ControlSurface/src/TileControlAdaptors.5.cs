/*
 * Reacts to tile creation by building front panel label adaptors for the new tile. Channel tiles
 * get two adaptors per strip across the tile's strip range, and control tiles get one
 * whole-surface context adaptor. Other tile types are ignored. A channel tile event whose
 * arguments do not carry strip information is logged as an error instead.
 */
namespace ControlSurface
{
    using System.Diagnostics;
    using PRIRORA.FrontPanel.Shared;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal static class TileControlAdaptors
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("TileControlAdaptors");

        public static void TileCreationHandler(object sender, TileValueEventArgs eventArgs)
        {
            if (eventArgs.TileType.IsChannelTileType())
            {
                var chanTileValueEventArgs = eventArgs as ChanTileValueEventArgs;
                if (chanTileValueEventArgs == null)
                {
                    log.TraceEvent(TraceEventType.Error, 0,
                        "TileValueEventsArgs isn't correct type for Channel tile ({0}).",
                        eventArgs.GetType());
                }
                else
                {
                    int startStrip = chanTileValueEventArgs.StripOffset;
                    // A tile at offset 8 with 4 strips covers strips 8 to 11 inclusive; with 0
                    // strips endStrip falls below startStrip and no adaptors are made.
                    int endStrip = startStrip + chanTileValueEventArgs.NumStrips - 1;
                    UpdateFrontPanel(startStrip, endStrip);
                }
            }
            else if (eventArgs.TileType.IsControlTileType())
                UpdateFrontPanelForControlTiles();
        }

        private static void UpdateFrontPanel(int startStrip, int endStrip)
        {
            for (int strip = startStrip; strip <= endStrip; strip++)
            {
                // Each strip gets one adaptor under the strip prefix and one under the fader
                // prefix, both with strip regularity and that strip's index.
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Strip, strip);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Strip, strip);
            }
        }

        private static void UpdateFrontPanelForControlTiles()
        {
            // Whole regularity with index 0 gives a single adaptor, however many control tiles are
            // created.
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Whole, 0);
        }
    }
}
