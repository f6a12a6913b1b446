/*
 * Compressor meter bar for the overview that registers itself as its own bar-mask handler. Only
 * level updates have an effect: they set PlotMaskLength.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    // Interaction logic for OverviewCompressorMeterBar.xaml
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            InitializeComponent();
            AddBarMaskHandler(this);
        }

        public void UpdateMeterBarLevel(double newlevel) { PlotMaskLength = newlevel; }
        /// <summary>
        /// Dimension, direction and brush updates are accepted and ignored.
        /// </summary>
        public void UpdateMeterBarDimensions(double width, double height) { }
        public void UpdateDrawDirection(MaskDrawDirection direction) { }
        public void UpdateBarMaskBrush(Brush newBrush) { }
        public void UpdateBarBgndBrush(Brush newBrush) { }
    }
}
