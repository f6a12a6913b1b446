using System;

using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Compressor meter bar shown in the overview.
    /// </summary>
    internal partial class OverviewCompressorMeterBar :
        CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            InitializeComponent();

            AddBarMaskHandler(this);
        }

        public void UpdateMeterBarLevel(double newlevel)
        {
            // Level updates can come from other threads, so the mask is set on the UI dispatcher.
            this.Dispatcher.BeginInvoke(
                new Action(() => PlotMaskLength = newlevel));
        }

        // The following methods aren't needed for the callers to know
        public void UpdateMeterBarDimensions(
            double width, double height) { }

        public void UpdateDrawDirection(MaskDrawDirection direction) { }

        public void UpdateBarMaskBrush(System.Windows.Media.Brush newBrush) { }
        public void UpdateBarBgndBrush(System.Windows.Media.Brush newBrush) { }
    }
}
