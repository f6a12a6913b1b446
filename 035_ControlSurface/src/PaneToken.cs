/*
 * Handles LiveTileManager's TileCreated event by creating front-panel label adaptors for the new
 * tile. A channel tile gets two session labels for each strip it covers, and a control tile gets
 * one persistent context label at index 0. The adaptors are constructed but not stored, so any
 * effect comes from their construction.
 */
using System.Diagnostics;

using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;



namespace ControlSurface
{
  static class PaneToken
  {
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileControlAdaptors");

    public static void SaveStream(object sender, TileValueEventArgs e)
    {
      // Channel types are checked first, so a tile type that tests true for both kinds gets only
      // channel handling.
      if (e.TileType.IsChannelTileType())
      {
        ChanTileValueEventArgs chanTileValueEventArgs = e as ChanTileValueEventArgs;
        // A channel tile whose args are not ChanTileValueEventArgs is traced as an error and no
        // labels are created.
        if (chanTileValueEventArgs == null)
        {
          s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "TileValueEventsArgs isn't correct type for Channel tile ({0}).",
                                   e.GetType());
          return;
        }

        int startIndex = chanTileValueEventArgs.StripOffset;
        // The end index is inclusive. For example, StripOffset 8 with NumStrips 4 gives strips 8
        // to 11. When NumStrips is 0, the end falls below the start and the loop creates nothing.
        int endIndex = chanTileValueEventArgs.StripOffset + chanTileValueEventArgs.NumStrips - 1;
        SetChannelStripDescriptionsOnFrontPanel(startIndex, endIndex);

        return;
      }

      if (e.TileType.IsControlTileType())
      {
        SetControlCellDescriptionsOnFrontPanel();
      }
    }

    private static void SetChannelStripDescriptionsOnFrontPanel(int startIndex, int endIndex)
    {
      for (int channelStripIndex = startIndex; channelStripIndex <= endIndex; channelStripIndex++)
      {
        // Each strip gets a strip label and a fader label, both with Session regularity and keyed
        // by the absolute strip index.
        new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Session, channelStripIndex);

        new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Session, channelStripIndex);
      }
    }

    private static void SetControlCellDescriptionsOnFrontPanel()
    {
      new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Persistent, 0);
    }
  }
}
