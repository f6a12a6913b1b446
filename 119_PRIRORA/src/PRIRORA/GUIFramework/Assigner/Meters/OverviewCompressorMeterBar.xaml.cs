namespace PRIRORA.GUIFramework.Assigner.Meters
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    partial class OverviewCompressorMeterBar : IHandlesMeterBarUpdates
    {
        public OverviewCompressorMeterBar()
        {
            InitializeComponent();
            // Registers this control as the handler for bar-mask updates, which arrive through
            // UpdateMeterBarLevel.
            AddBarMaskHandler(this);
        }

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(
           "ZoomMode", typeof(bool), typeof(OverviewCompressorMeterBar),
           new PropertyMetadata(false));

        /// <summary>
        /// get or set whether the meter is shown in zoom mode
        /// </summary>
        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public void UpdateMeterBarLevel(double newlevel)
        {
            // The instance and level are captured into one object so the queued delegate uses
            // exactly the values passed to this call.
            var tempSourceObject = new
            {
                _this = this,
                newlevel
            };

            // Callers may be on any thread; the new length is queued asynchronously to the
            // control's dispatcher, so this call never blocks, and updates apply in the order they
            // were posted.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tempSourceObject._this.PlotMaskLength = tempSourceObject.newlevel;
            }));
        }

        /// <summary>
        /// not applicable - just for the interface 
        /// application is expected not to use UpdateMeterBarDimensions
        /// since this class is expected to manage the meter dimensions
        /// </summary>
        public void UpdateMeterBarDimensions(double width, double height)
        {
        }

        /// <summary>
        /// not applicable - just for the interface 
        /// application is expected not to use UpdateDrawDirection
        /// since this class is in charge of drawing the meter bar on the screen
        /// </summary>
        public void UpdateDrawDirection(MaskDrawDirection direction)
        {
        }

        /// <summary>
        /// not applicable - just for the interface 
        /// application is expected not to use UpdateBarMaskBrush
        /// since this class is in charge of drawing the meter bar on the screen
        /// </summary>
        public void UpdateBarMaskBrush(Brush newBrush)
        {
        }

        /// <summary>
        /// not applicable - just for the interface 
        /// application is expected not to use UpdateBarBgndBrush
        /// since this class is in charge of drawing the meter bar on the screen
        /// </summary>
        public void UpdateBarBgndBrush(Brush newBrush)
        {
        }
    }
}
