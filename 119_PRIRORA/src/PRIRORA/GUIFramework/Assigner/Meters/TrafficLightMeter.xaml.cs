/*
 * Draws a gate traffic-light meter by passing its state to a hosted-visual helper: the
 * style-specific level source, the first meter bar, orientation, input, brushes, render size and
 * the refresh flag. The helper is attached to the XAML element rootVW at construction. After that,
 * each base-class change hook or WPF event maps to calls on it. Refresh is on only while the
 * control is both loaded and visible, and this is checked again on load, unload and each
 * visibility change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals;
using PRIRORA.MeterSlotsLib;
using PRIRORA.WpfCustomControls;


namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for TrafficLightMeter.xaml
    /// </summary>
    public partial class TrafficLightMeter : MeterView
    {
        /// <summary>
        /// The brush properties have no change callbacks, so they reach the visual host only when
        /// the render size changes.
        /// </summary>
        public static readonly DependencyProperty OpenBrushProperty = DependencyProperty.Register(
            "OpenBrush", typeof (Brush), typeof (TrafficLightMeter), new PropertyMetadata(null));

        public static readonly DependencyProperty TransitionBrushProperty = DependencyProperty.Register(
            "TransitionBrush", typeof (Brush), typeof (TrafficLightMeter), new PropertyMetadata(null));

        public static readonly DependencyProperty ClosedBrushProperty = DependencyProperty.Register(
            "ClosedBrush", typeof (Brush), typeof (TrafficLightMeter), new PropertyMetadata(null));

        /// <summary>
        /// Null means no style: the level source passed on is null, and the meter collapses when
        /// the bar list changes.
        /// </summary>
        private GateTrafficLightMeterStyle? m_trafficLightStyle;
        private readonly TrafficLightMeterVisualHostInterface m_trafficLightMeterVisualHostInterface = new TrafficLightMeterVisualHostInterface();

        public GateTrafficLightMeterStyle? TrafficLightStyle
        {
            get { return m_trafficLightStyle; }
            set
            {
                // Only a real change builds a new level source; setting the same style again keeps
                // the existing one.
                if (m_trafficLightStyle != value)
                {
                    m_trafficLightStyle = value;
                    // Drawmer and CSeries each get their own level object, and any other style
                    // leaves it null, which is still passed to the host.
                    IMeteredGateTrafficLightLevel trafficLightLevel = null; 
                    if (m_trafficLightStyle.HasValue)
                    {
                        if (m_trafficLightStyle.Value == GateTrafficLightMeterStyle.Drawmer)
                        {
                            trafficLightLevel = new MeteredDrawmerGateTrafficLightLevel();
                        }
                        else if (m_trafficLightStyle.Value == GateTrafficLightMeterStyle.CSeries)
                        {
                            trafficLightLevel = new MeteredCSeriesGateTrafficLightLevel();
                        }
                    }
                    m_trafficLightMeterVisualHostInterface.SetMeteredTrafficLightLevel(trafficLightLevel);
                }
            }
        }

        public Brush OpenBrush
        {
            get { return (Brush)GetValue(OpenBrushProperty); }
            set { SetValue(OpenBrushProperty, value); }
        }

        public Brush TransitionBrush
        {
            get { return (Brush)GetValue(TransitionBrushProperty); }
            set { SetValue(TransitionBrushProperty, value); }
        }

        public Brush ClosedBrush
        {
            get { return (Brush)GetValue(ClosedBrushProperty); }
            set { SetValue(ClosedBrushProperty, value); }
        }

        public TrafficLightMeter()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the rootVW element that the visuals
            // are attached to.
            m_trafficLightMeterVisualHostInterface.InitialiseHostedVisuals(rootVW);

            Loaded += OnLoadorUnload;
            Unloaded += OnLoadorUnload;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        protected override void OnSingleMeterBarsPropertyChanged()
        {
            // Collapses when there is no style or no bar; otherwise only the first bar drives the
            // light and any others are ignored.
            if(!TrafficLightStyle.HasValue || SingleMeterBars == null || SingleMeterBars.Count < 1)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                m_trafficLightMeterVisualHostInterface.SetMeterBarInfo(SingleMeterBars[0]);
                Visibility = Visibility.Visible;
            }
        }

        protected override void OnMeterOrientationPropertyChanged()
        {
            m_trafficLightMeterVisualHostInterface.SetOrientation(MeterOrientation);
        }

        protected override void OnMeterInPropertyChanged()
        {
            m_trafficLightMeterVisualHostInterface.SetMeterIn(MeterIn);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // All three brushes must be set by the first size change. Frozen versions are handed
            // over, so later edits to the brush objects do not reach the host.
            var closedBrushClone = (Brush)ClosedBrush.GetAsFrozen();
            var transitionBrushClone = (Brush) TransitionBrush.GetAsFrozen();
            var openBrushClone = (Brush)OpenBrush.GetAsFrozen();
            m_trafficLightMeterVisualHostInterface.SetTrafficLightBrushes(closedBrushClone, transitionBrushClone, openBrushClone);
            // Orientation is sent again after the new dimensions, as well as from
            // OnMeterOrientationPropertyChanged.
            m_trafficLightMeterVisualHostInterface.SetRenderDimensions(ActualWidth, ActualHeight);
            m_trafficLightMeterVisualHostInterface.SetOrientation(MeterOrientation);
        }

        private void OnLoadorUnload(Object sender, RoutedEventArgs e)
        {
            // Computed from the current state rather than from which event fired, so one handler
            // serves both Loaded and Unloaded.
            m_trafficLightMeterVisualHostInterface.SetRefreshEnabled(IsVisible && IsLoaded);
        }

        private void OnIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control stops refresh, and showing it resumes refresh only if it is also
            // loaded.
            m_trafficLightMeterVisualHostInterface.SetRefreshEnabled(IsVisible && IsLoaded);
        }
    }
}
