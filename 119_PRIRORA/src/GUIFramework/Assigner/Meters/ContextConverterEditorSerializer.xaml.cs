using System;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for OverviewCompressorMeterBar.xaml
    /// </summary>
    internal partial class OverviewCompressorMeterBar : IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            InitializeComponent();
            // The bar registers itself as its own update handler, so the base class delivers level
            // changes to UpdateMeterBarLevel.
            AddBarMaskHandler(this);
        }

        public void UpdateMeterBarLevel(double newlevel)
        {
            // The call may arrive off the UI thread. BeginInvoke marshals the mask change onto the
            // dispatcher without blocking the caller.
            this.Dispatcher.BeginInvoke(new Action(

                delegate
                {
                    // Levels are applied in the order they were queued, so the last value posted
                    // wins.
                    this.PlotMaskLength = newlevel;

                }));
        }

        // this method is here just to satisfy the IHandlesMeterBarUpdates contract.
        public void UpdateMeterBarDimensions(double width, double height)
        {
        }

        // this method is here just to satisfy the IHandlesMeterBarUpdates contract.
        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
        }

        // this method is here just to satisfy the IHandlesMeterBarUpdates contract.
        public void UpdateBarMaskBrush(System.Windows.Media.Brush newBrush)
        {
        }

        // this method is here just to satisfy the IHandlesMeterBarUpdates contract.
        public void UpdateBarBgndBrush(System.Windows.Media.Brush newBrush)
        {
        }
    }
}
