/*
 * A WPF meter bar that shows a level by setting the inherited PlotMaskLength. It registers itself
 * with its CompressorMeterBar base as its own bar-mask handler. Level updates may come from any
 * thread and are queued onto the control's dispatcher before they are applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for overviewcompressormeterbar.xaml
    /// </summary>
    internal partial class ToolbarSymbolSite : CompressorMeterBar, IHandlesMeterBarUpdates
    {
        public ToolbarSymbolSite()
        {
            InitializeComponent();
            AddBarMaskHandler(this);
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(ToolbarSymbolSite),
            new PropertyMetadata(false));

        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }


        public void UpdateMeterBarLevel(double newlevel)
        {
            // BeginInvoke queues the call and returns at once, so the level is applied later on
            // the UI thread that owns this control.
            this.Dispatcher.BeginInvoke(() => ChangeMemory(newlevel));
        }

        public void UpdateMeterBarDimensions(double width, double height)
        {
           
        }

        /// <summary>
        /// Runs only through the dispatcher queue from UpdateMeterBarLevel.
        /// </summary>
        void ChangeMemory(double level)
        {
            PlotMaskLength = level;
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
