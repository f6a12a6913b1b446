/*
 * Adapts the compressor meter bar to bar updates: it registers itself as a mask handler and
 * applies only level updates to PlotMaskLength. All other update calls are ignored.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;


namespace GUIFramework.Assigner.Meters
{
	internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
	{
		public void UpdateMeterBarLevel(double newlevel)
		{
			// The level passes through unchanged as the plot's mask length.
			PlotMaskLength = newlevel;
		}

		public void UpdateMeterBarDimensions(double width, double height)
		{
		}

		public void UpdateDrawDirection(MaskDrawDirection direction)
		{
		}

		public void UpdateBarMaskBrush(Brush newBrush)
		{
		}

		public void UpdateBarBgndBrush(Brush newBrush)
		{
		}

		public OverviewCompressorMeterBar()
		{
			InitializeComponent();

			AddBarMaskHandler(this);
		}
	}

}
