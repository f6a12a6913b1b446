#nullable disable
using System;
using System.Windows;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverviewCompressorMeterBar.xaml
    /// </summary>
    internal partial class OverviewCompressorMeterBar : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        #region Ctor

        public OverviewCompressorMeterBar()
        {
            InitializeComponent();

            // this object will handle UpdateGrMask messages broadcast by the (Vertical) MeterBar
            AddBarMaskHandler( this );
        }
        #endregion
        #region Implementation

        // IHandlesMeterBarUpdates Members

        public void UpdateMeterBarLevel(double newlevel)
        {
            // Queued onto the UI thread because updates can arrive from other threads; the order
            // among several pending updates is kept by the dispatcher.
            Dispatcher.BeginInvoke(new Action(() => PlotMaskLength = newlevel));
        }

        // no-op IMPORTANT: do not remove

        public void UpdateMeterBarDimensions(double width, double height)
        {
        }
        // no-op IMPORTANT: do not remove

        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
        }

        // no-op IMPORTANT: do not remove

        public void UpdateBarMaskBrush(System.Windows.Media.Brush newBrush)
        {
        }

        // no-op IMPORTANT: do not remove

        public void UpdateBarBgndBrush(System.Windows.Media.Brush newBrush)
        {
        }
        #endregion
    }
}
