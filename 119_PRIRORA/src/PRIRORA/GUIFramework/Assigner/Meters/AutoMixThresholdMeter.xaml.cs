/*
 * Single-indicator meter built on MeterView that hands its drawing to a visual host over
 * meterCanvas. When the base class reports a SingleMeterBars change, only the first bar is
 * forwarded, or null when there is none, and HasMeterSourceInfo records whether a bar existed.
 * Brushes, label text and font settings are sent to the host only from OnRenderSizeChanged, so
 * changing them alone does not reach the host in this code. One handler covers both Loaded and
 * Unloaded and another covers visibility; both keep the host's flags current.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;
using System;
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class AutoMixThresholdMeter : MeterView
    {
        /// <summary>
        /// Assigned once, after InitializeComponent, with the canvas created by the XAML.
        /// </summary>
        private readonly AutoMixThresholdMeterVisualHostInterface visualHostInterface;

        #region Public Properties for binding

        public AutoMixThresholdMeter()
        {
            InitializeComponent();
            visualHostInterface = new AutoMixThresholdMeterVisualHostInterface();
            visualHostInterface.InitialiseHostedVisuals(meterCanvas);
        }

        /// <summary>
        /// Defaults to an empty string; the same value is used for both text arguments sent to the
        /// host.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(AutoMixThresholdMeter), new PropertyMetadata(string.Empty));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set{ SetValue(LabelProperty, value); }
        }



        /// <summary>
        /// Defaults to null and is read only in OnRenderSizeChanged, where it is frozen before
        /// being passed on.
        /// </summary>
        public static readonly DependencyProperty LitFillProperty =
            DependencyProperty.Register("LitFill", typeof(Brush), typeof(AutoMixThresholdMeter), new PropertyMetadata(null));
        public Brush LitFill
        {
            get { return (Brush)GetValue(LitFillProperty); }
            set { SetValue(LitFillProperty, value); }
        }


        
        
        public static readonly DependencyProperty UnlitLabelBrushProperty =
            DependencyProperty.Register("UnlitLabelBrush", typeof(Brush), typeof(AutoMixThresholdMeter), new PropertyMetadata(null));

        public Brush UnlitLabelBrush
        {
            get { return (Brush)GetValue(UnlitLabelBrushProperty); }
            set { SetValue(UnlitLabelBrushProperty, value); }
        }


        public static readonly DependencyProperty LitLabelBrushProperty =
            DependencyProperty.Register("LitLabelBrush", typeof(Brush), typeof(AutoMixThresholdMeter), new PropertyMetadata(null));

        public Brush LitLabelBrush
        {
            get { return (Brush)GetValue(LitLabelBrushProperty); }
            set { SetValue(LitLabelBrushProperty, value); }
        }

        /// <summary>
        /// Set by code whenever the bar list changes, so bindings can react to whether any source
        /// bar is present; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty HasMeterSourceInfoProperty =
            DependencyProperty.Register("HasMeterSourceInfo", typeof(bool), typeof(AutoMixThresholdMeter), new PropertyMetadata(false));

        public bool HasMeterSourceInfo
        {
            get { return (bool)GetValue(HasMeterSourceInfoProperty); }
            set { SetValue(HasMeterSourceInfoProperty, value); }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// The host always receives a one-element array. For a list of three bars it holds only the
        /// first bar; for a null or empty list it holds a single null entry.
        /// </summary>
        protected override void OnSingleMeterBarsPropertyChanged()
        {
            MeterFormatConverter.SingleMeterBarInfo barInfo;
            if (SingleMeterBars == null || SingleMeterBars.Count < 1) 
            {
                barInfo = null;
                HasMeterSourceInfo = false;
            } else 
            {
                barInfo = SingleMeterBars[0];
                HasMeterSourceInfo = true;
            }
            visualHostInterface.SetMeterBarInfo(new MeterFormatConverter.SingleMeterBarInfo[] { barInfo });
        }


        /// <summary>
        /// A single handler serves both events: IsLoaded is already true on Loaded and false on
        /// Unloaded, so reading it gives the right flag for either.
        /// </summary>
        private void OnLoadedOrUnloaded(object sender, RoutedEventArgs e)
        {
            visualHostInterface.SetIsLoaded(this.IsLoaded);
        }

        /// <summary>
        /// Forwards the current IsVisible so the host can tell when the meter is on screen.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            visualHostInterface.SetIsVisible(this.IsVisible);
        }


        /// <summary>
        /// Uses RenderSize and, unlike the bar control, does not call the base handler. Every
        /// brush, text and font value is re-sent on each size change, as this is the only place
        /// they reach the host.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            visualHostInterface.SetMeterDimensions(this.RenderSize.Width, this.RenderSize.Height);
            visualHostInterface.SetIndicatorBrushes((Brush)this.LitFill.GetAsFrozen(),
                                                    (Brush)this.Background.GetAsFrozen(),
                                                    (Brush)this.LitLabelBrush.GetAsFrozen(),
                                                    (Brush)this.UnlitLabelBrush.GetAsFrozen());
            // The same Label is passed for both text arguments.
            visualHostInterface.SetIndicatorText(Label, Label);
            visualHostInterface.SetTextFontParameters(FontFamily, FontWeight, FontStyle, FontSize);
        }


        #endregion

    }
}
