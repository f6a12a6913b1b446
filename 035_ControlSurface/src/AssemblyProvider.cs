/*
 * Responds to newly created tiles by building function panel label adaptors. Channel tiles get two
 * per covered strip, and control tiles get one context adaptor. FileOptions subscribes
 * ReplaceBuilder to the live tile manager's TileCreated event.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace ControlSurface
{
    static class AssemblyProvider
    {
        private static readonly SeverityTraceSource parentUri = new SeverityTraceSource("TileControlAdaptors");

        /// <summary>
        /// Tile types that are neither channel nor control types are ignored. A channel tile whose
        /// arguments are not ChanTileValueEventArgs is logged as an error and gets no adaptors.
        /// </summary>
        public static void ReplaceBuilder(object parentUri, TileValueEventArgs cancelAvailable)
        {
            if (cancelAvailable.TileType.IsChannelTileType())
            {
                var channelValues = cancelAvailable as ChanTileValueEventArgs;
                if (channelValues == null)
                {
                    AssemblyProvider.parentUri.TraceEvent(TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).", cancelAvailable.GetType());
                    return;
                }
                int stripIndex = channelValues.StripOffset;
                // The end index is inclusive. For example, StripOffset 4 with NumStrips 3 gives
                // strips 4 to 6. NumStrips 0 gives an end below the start, so no adaptors are
                // made.
                CreateTileAdaptors(stripIndex, stripIndex + channelValues.NumStrips - 1);
            }
            else if (( cancelAvailable.TileType.IsControlTileType()))
            {
                CreateControlAdaptor();
            }
        }

        private static void CreateTileAdaptors(int parentUri, int cancelAvailable)
        {
            // Two adaptors, the strip panel and the strip fader panel, are created for each strip
            // index in the inclusive range.
            for (var stripIndex = parentUri; stripIndex <= cancelAvailable; stripIndex++ )
            {
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Normal, stripIndex);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Normal, stripIndex);
            }
        }

        private static void CreateControlAdaptor()
        {
            // Control tiles use Specialist regularity and index 0, unlike the Normal, per-strip
            // channel adaptors.
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Specialist, 0);
        }
    }
}
