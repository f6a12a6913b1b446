using PRIRORA.Severity;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;

namespace ControlSurface
{
  /// <summary>
  /// Control surface tile display and control adaptor code.
  /// </summary>
  internal static class TileControlAdaptors
  {
    /// <summary> Exception event switches for <see cref="TileControlAdaptors"/>. </summary>
    private static readonly SeverityTraceSource src = new SeverityTraceSource("TileControlAdaptors");

    /// <summary> Called by the tile manager of the <see cref="ControlSurface.LiveControlSurfaceApp"/> when creating a Tile (for example,
    /// one struck via USB). The tile manager passes us the corresponding
    /// <see cref="TileValueEventArgs"/>, but has somehow lost the underlying derived class, so we cast to it.</summary>
    /// <param name="panel">Parameter of type object - unused.</param>
    /// <param name="e"><see cref="ChanTileValueEventArgs"/> describing the Tile just created.</param>
    public static void OnTileCreated(object panel, TileValueEventArgs e)
    {
      if (e.TileType.IsChannelTileType())
      {
        var args = e as ChanTileValueEventArgs;

        // If the channel tile has the wrong event-args type, this is logged and no adaptors are
        // made.
        if (args == null)
        {
          src.TraceEvent(System.Diagnostics.TraceEventType.Error,
                         0,
                         "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());

          return;
        }

        int startStrip = args.StripOffset;
        // The end strip is inclusive, so an offset of 8 with 4 strips covers strips 8 to 11. With
        // zero strips the range is empty.
        int endStrip = (startStrip + args.NumStrips) - 1;

        CreateChannelStripAdaptors(startStrip,
                                   endStrip);
      }
      else if (e.TileType.IsControlTileType())
      {
        // Tiles that are neither channel nor control types get no adaptors.
        CreateControlTileAdaptor();
      }
    }

    private static void CreateChannelStripAdaptors(int startStrip, int endStrip)
    {
      // Each strip gets two label adaptors, one for the strip and one for its fader.
      for (int idx = startStrip; idx <= endStrip; idx++)
      {
        new FunctionPanelLabelAdaptor("ChanTileStripFP.",
                                      AssignerRegularity.ActiveInSingle,
                                      idx);

        new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.",
                                      AssignerRegularity.ActiveInSingle,
                                      idx);
      }
    }

    private static void CreateControlTileAdaptor()
    {
      // The control tile has one shared adaptor at index 0, and it is active in multi mode.
      new FunctionPanelLabelAdaptor("ControlTile.Context.",
                                    AssignerRegularity.ActiveInMulti,
                                    0);
    }
  }
}
