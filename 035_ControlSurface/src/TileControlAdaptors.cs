/*
 * Handles tile creation events by creating function panel label adaptors for the new tile. A
 * channel tile gets two secondary adaptors per strip, over the strip range its event describes. A
 * control tile gets one primary adaptor with index 0. Any other tile type creates nothing. The
 * adaptors are created without being stored.
 */
using System.Diagnostics;

using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace ControlSurface
{
    static class TileControlAdaptors
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("TileControlAdaptors");

        public static void OnTileCreated( object sender, TileValueEventArgs e )
        {
            if (e.TileType.IsChannelTileType())
            {
                ChanTileValueEventArgs chanTileValueEvent = e as ChanTileValueEventArgs;
                // A channel tile whose arguments are not ChanTileValueEventArgs is logged as an
                // error and skipped.
                if(chanTileValueEvent == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).",e.GetType());
                    return;
                }

                int firstStrip = chanTileValueEvent.StripOffset;
                // The range is inclusive: StripOffset 8 with NumStrips 4 gives strips 8 to 11.
                // NumStrips 0 makes lastStrip one less than firstStrip, so no adaptors are
                // created.
                int lastStrip = firstStrip + chanTileValueEvent.NumStrips - 1;

                CreateChannelStripAdaptors( firstStrip, lastStrip );
            }
            else if( e.TileType.IsControlTileType())
            {
                CreateControlTileAdaptors();
            }
        }

        static void CreateChannelStripAdaptors( int firstStrip, int lastStrip)
        {
            // Each strip gets one adaptor for the strip panel and one for the fader panel.
            for(int index = firstStrip; index<= lastStrip; ++index)
            {
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Secondary, index);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Secondary, index);
            }
        }
        static void CreateControlTileAdaptors()
        {
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Primary,0);
        }
    }
}
