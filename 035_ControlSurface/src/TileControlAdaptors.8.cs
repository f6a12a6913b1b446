namespace ControlSurface
{
    using System.Diagnostics;
    using PRIRORA.FrontPanel.Shared;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    ///     This Adaptor class registers for TileValue update events and performs action based on the Tile value
    ///     on the Control Surface FrontPanel.
    /// </summary>
    internal static class TileControlAdaptors
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("TileControlAdaptors");

        /// <summary>
        /// Sets the labels for a newly created tile.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TileValueEventArgs" /> instance containing the event data.</param>
        public static void OnTileCreated(object sender, TileValueEventArgs e)
        {
            // Channel tiles get labels per strip; control tiles get the one global context label;
            // other tile types get none.
            if (e.TileType.IsChannelTileType())
            {
                // A channel tile is expected to carry strip data; without it the error is traced
                // and no labels are made.
                if (!(e is ChanTileValueEventArgs tileValueEventArgs))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());

                    return;
                }

                var startStrip = tileValueEventArgs.StripOffset;
                // The end strip is inclusive: an offset of 8 with 4 strips covers strips 8 to 11.
                var endStrip   = startStrip + tileValueEventArgs.NumStrips - 1;

                SetChannelStripLabels(startStrip, endStrip);
            }
            else if (e.TileType.IsControlTileType())
            {
                SetContextLabel();
            }
        }

        /// <summary>
        /// Sets the channel strip label.
        /// </summary>
        /// <param name="startStrip">The start strip.</param>
        /// <param name="endStrip">The end strip.</param>
        private static void SetChannelStripLabels(int startStrip, int endStrip)
        {
            // Each strip gets a function panel label and a fader label, both scoped to that strip
            // number. If there are zero strips the loop makes no labels.
            for (int strip = startStrip; strip <= endStrip; strip++)
            {
                // The adaptor objects are not kept; only the constructor call is used here.
                new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Scoped, strip);
                new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Scoped, strip);
            }
        }

        /// <summary>
        /// Sets the context label.
        /// </summary>
        private static void SetContextLabel()
        {
            // There is a single global context label, so the scope index is always 0.
            new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Global, 0);
        }
    }
}
