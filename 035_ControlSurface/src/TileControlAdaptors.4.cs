/*
 * Adds function panel label adaptors when the tile manager reports a new tile. Channel tiles get
 * two adaptors for each strip they cover, control tiles get one context adaptor, and other tile
 * types get none.
 */
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace ControlSurface
{
	static class TileControlAdaptors
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileControlAdaptors");

		public static void OnTileCreated(object sender, TileValueEventArgs e)
		{
			if (e.TileType.IsChannelTileType())
			{
				ChanTileValueEventArgs chanArgs = e as ChanTileValueEventArgs;
				if (chanArgs == null)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TileValueEventsArgs isn't correct type for Channel tile ({0}).", e.GetType());
					return;
				}

				int firstStrip = chanArgs.StripOffset;
				// The strip range is inclusive: StripOffset 8 with NumStrips 4 gives strips 8 to
				// 11 and eight adaptors, while NumStrips 0 gives an empty range.
				CreateChannelStripAdaptors(firstStrip, firstStrip + chanArgs.NumStrips - 1);
			}
			else if (e.TileType.IsControlTileType())
			{
				CreateControlTileAdaptors();
			}
		}

		private static void CreateChannelStripAdaptors(int firstStrip, int lastStrip)
		{
			for (int i = firstStrip; i <= lastStrip; ++i)
			{
				new FunctionPanelLabelAdaptor("ChanTileStripFP.", AssignerRegularity.Regular, i);
				new FunctionPanelLabelAdaptor("ChanTileStripFaderFP.", AssignerRegularity.Regular, i);
			}
		}

		private static void CreateControlTileAdaptors()
		{
			new FunctionPanelLabelAdaptor("ControlTile.Context.", AssignerRegularity.Heartbeat);
		}

	}
}
