using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for StandardCompressorMeterBar.xaml
    /// </summary>
    public partial class StandardCompressorMeterBar :
        CompressorMeterBar,
        IHandlesMeterBarUpdates
    {
        #region Construction

        public StandardCompressorMeterBar()
        {
            InitializeComponent();
            // Registers this bar as its own update handler with the base class, which then calls
            // the IHandlesMeterBarUpdates members below.
            base.AddBarMaskHandler(this);
        }

        #endregion

        #region IHandlesMeterBarUpdates Members

        public void UpdateMeterBarLevel(double newlevel)
        {
            // make sure the layout of meter bars is changed on the UI thread
            Dispatcher.BeginInvoke(new Action(() => { PlotMaskLength = newlevel; }));
        }

        public void UpdateMeterBarDimensions(double width, double height)
        {
            // nothing required
        }

        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
            // nothing required
        }

        public void UpdateBarMaskBrush(Brush newBrush)
        {
            // nothing required
        }

        public void UpdateBarBgndBrush(Brush newBrush)
        {
            // nothing required
        }

        #endregion
    }
}
