/*
 * Shows a compressor meter level through the bar-mask handler interface: the constructor registers
 * the bar as its own handler, and only level updates have any effect.
 */
using System.Windows;
using System.Windows.Media;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    ///     OverviewCompressorMeterBar.xaml에 대한 상호 작용 논리
    /// </summary>
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            this.InitializeComponent();
            this.AddBarMaskHandler(this);
        }

        public void UpdateMeterBarLevel(double newlevel)
        {
            // BeginInvoke queues the assignment on the control's dispatcher, so callers on any
            // thread can report a level and PlotMaskLength is still set on the UI thread.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.PlotMaskLength = newlevel;
            }));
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

    }
}
