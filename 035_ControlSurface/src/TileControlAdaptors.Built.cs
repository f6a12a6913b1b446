/*
 * Builds function-panel label adaptors for each tile the tile manager reports. SetupTileHandlers
 * handles the TileCreated event and branches on tile type. A channel tile gets two per-strip
 * adaptors for every strip it covers. A control tile gets one per-console context adaptor. Any
 * other tile type gets nothing.
 */
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="TileControlAdaptors" />
    /// </summary>
    internal static class TileControlAdaptors
    {
        /// <summary>
        /// Defines the TraceSource
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TileControlAdaptors");

        /// <summary>
        /// The SetupTileHandlers
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="TileValueEventArgs"/></param>
        public static void SetupTileHandlers(object sender, TileValueEventArgs e)
        {
            if (e.TileType.IsChannelTileType())
            {
                var channelTileEvent = e as ChanTileValueEventArgs;
                // A channel tile whose arguments are not ChanTileValueEventArgs cannot give a
                // strip range, so the runtime type is logged and no adaptors are built.
                if (channelTileEvent == null)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).",
                                           e.GetType());

                    return;
                }

                int firstStrip = channelTileEvent.StripOffset;
                // The range is inclusive. For example, StripOffset 8 with NumStrips 4 gives strips
                // 8 to 11. With NumStrips 0, lastStrip is below firstStrip and no adaptors are
                // built.
                int lastStrip = channelTileEvent.StripOffset + channelTileEvent.NumStrips - 1;
                BuildStripAdaptors(firstStrip, lastStrip);
            }
            else if (e.TileType.IsControlTileType())
            {
                // Each control-tile event builds another context adaptor at console index 0.
                BuildContextAdaptor();
            }
        }

        /// <summary>
        /// The BuildStripAdaptors
        /// </summary>
        /// <param name="firstStrip">The firstStrip<see cref="int"/></param>
        /// <param name="lastStrip">The lastStrip<see cref="int"/></param>
        private static void BuildStripAdaptors(int firstStrip, int lastStrip)
        {
            // Each strip in the inclusive range gets both a strip adaptor and a fader adaptor,
            // with the strip number as the per-strip index.
            for (int currentStrip = firstStrip; currentStrip <= lastStrip; currentStrip++)
            {
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.PerStrip, currentStrip);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.PerStrip, currentStrip);
            }
        }

        /// <summary>
        /// The BuildContextAdaptor
        /// </summary>
        private static void BuildContextAdaptor()
        {
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.PerConsole, 0);
        }
    }
}
