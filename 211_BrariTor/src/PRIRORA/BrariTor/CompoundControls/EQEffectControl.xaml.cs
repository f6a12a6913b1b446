/*
 * Draws an equalizer response view made of a combined plot, a background plot, high-pass and
 * low-pass curves and eight band curves. All twelve plots share one MultiEQGraphCalc, so they
 * compute over the same frequency range and point count. Each dependency property's change
 * callback copies its value into the named child elements. ShowThumbs also switches the frequency
 * range and the minimum size, and PlotPoints reaches every plot and the calculator. Handlers wired
 * in XAML show or hide each band curve from its thumb box's selection, send mouse or touch presses
 * on a box to the matching thumb button, and show or hide the "in" marks from LED states.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.DisplayUtils;
using PRIRORA.WpfCustomControls;
using System.Windows.Media;

namespace PRIRORA.BrariTor.CompoundControls
{
    /// <summary>
    /// Interaction logic for EQEffectControl.xaml
    /// </summary>
    public partial class EQEffectControl : UserControl
    {
        /// <summary>
        /// The one calculator every plot reads from. Because it is readonly, the instance built in
        /// the constructor is never replaced, and later range changes go through SetFreqRange
        /// instead.
        /// </summary>
        private readonly MultiEQGraphCalc m_graphCalc = null;

        /// <summary>
        /// The current frequency range sent to the calculator. The starting values 17 and 23000
        /// match the ShowThumbs true branch, because ShowThumbs defaults to true and its callback
        /// does not run for the default.
        /// </summary>
        private double m_minFreq = 17;
        private double m_maxFreq = 23000;
        public EQEffectControl()
        {
            // Created before InitializeComponent so that property callbacks raised while the XAML
            // loads find a non-null calculator when they call SetFreqRange.
            m_graphCalc = new MultiEQGraphCalc(m_minFreq, m_maxFreq, 200, 10, true, false, 180);
            InitializeComponent();

            // The plot fields are assigned by InitializeComponent, so the shared calculator can
            // only be attached after it. The same instance goes to all twelve plots so their
            // curves line up on one axis.
            m_graphPlot.MultiGraphCalc = m_graphCalc;
            m_graphPlotBack.MultiGraphCalc = m_graphCalc;
            m_hpfPlot.MultiGraphCalc = m_graphCalc;
            m_lpfPlot.MultiGraphCalc = m_graphCalc;
            m_band1Plot.MultiGraphCalc = m_graphCalc;
            m_band2Plot.MultiGraphCalc = m_graphCalc;
            m_band3Plot.MultiGraphCalc = m_graphCalc;
            m_band4Plot.MultiGraphCalc = m_graphCalc;
            m_band5Plot.MultiGraphCalc = m_graphCalc;
            m_band6Plot.MultiGraphCalc = m_graphCalc;
            m_band7Plot.MultiGraphCalc = m_graphCalc;
            m_band8Plot.MultiGraphCalc = m_graphCalc;
        }

        #region properties

        /// <summary>
        /// Defaults to true and binds two-way by default. The callback fires only when the value
        /// changes, so the shown-thumbs state at startup comes from field initializers and XAML
        /// rather than from the callback.
        /// </summary>
        public static readonly DependencyProperty ShowThumbsProperty = DependencyProperty.Register("ShowThumbs", typeof(bool),
            typeof(EQEffectControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowThumbsPropertyChanged));

        private static void OnShowThumbsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EQEffectControl control = (EQEffectControl)source;

            // All ten thumb boxes, the eight bands plus HPF and LPF, get the same state. Collapsed
            // rather than Hidden means hidden boxes also give up their layout space.
            Visibility eQThumbState = control.ShowThumbs ? Visibility.Visible : Visibility.Collapsed;
            control.m_eQThumbBox1.Visibility = control.m_eQThumbBox2.Visibility = control.m_eQThumbBox3.Visibility = control.m_eQThumbBox4.Visibility =
                control.m_eQThumbBox5.Visibility = control.m_eQThumbBox6.Visibility = control.m_eQThumbBox7.Visibility = control.m_eQThumbBox8.Visibility =
                control.m_eQThumbBoxHPF.Visibility = control.m_eQThumbBoxLPF.Visibility = eQThumbState;

            // The chained assignment sets the thumb size of both containers to 0 in either branch.
            control.m_eqThumbContainer.EQThumbSize = control.m_eqGridContainer.EQThumbSize = 0;

            //some changes in plot for hiding thumbs
            if (control.ShowThumbs)
            {
                // With thumbs shown, the control keeps at least 72 by 72 and spans 17 to 23000.
                // Without thumbs it may shrink to 2 by 2, and the range narrows to 20 to 20000.
                control.MinHeight = 72;
                control.MinWidth = 72;

                control.m_minFreq = 17;
                control.m_maxFreq = 23000;
            }
            else
            {
                control.MinHeight = 2;
                control.MinWidth = 2;

                control.m_minFreq = 20;
                control.m_maxFreq = 20000;
            }
            // Rebuilds the calculator's axis from the range just chosen and the current
            // PlotPoints. For example, hiding thumbs with PlotPoints at 3 calls SetFreqRange(20,
            // 20000, 3).
            control.m_graphCalc.SetFreqRange(control.m_minFreq, control.m_maxFreq, control.PlotPoints);
            control.UpdateThumbContainerWidth();
        }

        public bool ShowThumbs
        {
            get { return (bool)GetValue(ShowThumbsProperty); }
            set { SetValue(ShowThumbsProperty, value); }
        }

        /// <summary>
        /// Defaults to Transparent and binds two-way. The callback copies the brush into both the
        /// thumb container and the grid container so the two layers match.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register("GridColor", typeof(Brush), typeof(EQEffectControl),
            new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGridColorPropertyChanged));

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EQEffectControl control = (EQEffectControl)source;

            control.m_eqThumbContainer.GridColor = control.GridColor;
            control.m_eqGridContainer.GridColor = control.GridColor;
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so no scale shows until it is set. The callback sends the value to
        /// both containers.
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register("ShowScale", typeof(bool),
            typeof(EQEffectControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowScalePropertyChanged));


        private static void OnShowScalePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EQEffectControl control = (EQEffectControl)source;

            control.m_eqThumbContainer.ShowScale = control.ShowScale;
            control.m_eqGridContainer.ShowScale = control.ShowScale;
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        /// <summary>
        /// Only the combined plot and its background plot take this brush as their Foreground. The
        /// band, HPF and LPF plots are left with whatever foreground they already have.
        /// </summary>
        public static readonly DependencyProperty PlotColorProperty = DependencyProperty.Register("PlotColor", typeof(Brush),
            typeof(EQEffectControl), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPlotColorPropertyChanged));

        private static void OnPlotColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EQEffectControl control = (EQEffectControl)source;

            control.m_graphPlot.Foreground = control.PlotColor;
            control.m_graphPlotBack.Foreground = control.PlotColor;
        }

        public Brush PlotColor
        {
            get { return (Brush)GetValue(PlotColorProperty); }
            set { SetValue(PlotColorProperty, value); }
        }

        /// <summary>
        /// Defaults to 3 and, unlike the other properties here, does not bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty PlotPointsProperty = DependencyProperty.Register("PlotPoints", typeof(int),
            typeof(EQEffectControl), new FrameworkPropertyMetadata(3, PlotPointsPropertyChanged));

        private static void PlotPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EQEffectControl control = (EQEffectControl)source;

            // Every plot gets the same point count, so the curves are sampled at matching
            // positions.
            control.m_graphPlot.PointCount = control.PlotPoints;
            control.m_graphPlotBack.PointCount = control.PlotPoints;
            control.m_hpfPlot.PointCount = control.PlotPoints;
            control.m_lpfPlot.PointCount = control.PlotPoints;
            control.m_band1Plot.PointCount = control.PlotPoints;
            control.m_band2Plot.PointCount = control.PlotPoints;
            control.m_band3Plot.PointCount = control.PlotPoints;
            control.m_band4Plot.PointCount = control.PlotPoints;
            control.m_band5Plot.PointCount = control.PlotPoints;
            control.m_band6Plot.PointCount = control.PlotPoints;
            control.m_band7Plot.PointCount = control.PlotPoints;
            control.m_band8Plot.PointCount = control.PlotPoints;

            // The calculator is rebuilt last, using the range fields that ShowThumbs last set. For
            // example, setting PlotPoints to 200 while thumbs are hidden calls SetFreqRange(20,
            // 20000, 200).
            control.m_graphCalc.SetFreqRange(control.m_minFreq, control.m_maxFreq, control.PlotPoints);
        }

        public int PlotPoints
        {
            get { return (int)GetValue(PlotPointsProperty); }
            set { SetValue(PlotPointsProperty, value); }
        }
        #endregion

        private void EQThumbContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumbContainerWidth();
        }

        private void UpdateThumbContainerWidth()
        {
            double width = m_eqThumbContainer.ActualWidth;
        }

        private void EQ_Loaded(object sender, RoutedEventArgs e)
        {
            // The GridColor callback runs only on a change, so a control that keeps the default
            // brush would never push it to its containers. Copying it again on Loaded covers that
            // case.
            m_eqThumbContainer.GridColor = GridColor;
            m_eqGridContainer.GridColor = GridColor;
        }

        #region EQThumbHandlers

        /// <summary>
        /// A selected thumb box shows its band curve. An unselected one uses Hidden, which keeps
        /// the curve's layout slot, unlike the Collapsed used for the thumb boxes. The handlers for
        /// bands 2 to 8, HPF and LPF follow the same pattern.
        /// </summary>
        private void m_eQThumbBox1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band1Plot.Visibility = m_eQThumbBox1.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox2_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band2Plot.Visibility = m_eQThumbBox2.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox3_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band3Plot.Visibility = m_eQThumbBox3.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox4_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band4Plot.Visibility = m_eQThumbBox4.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox5_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band5Plot.Visibility = m_eQThumbBox5.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox6_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band6Plot.Visibility = m_eQThumbBox6.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox7_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band7Plot.Visibility = m_eQThumbBox7.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBox8_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_band8Plot.Visibility = m_eQThumbBox8.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBoxHPF_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_hpfPlot.Visibility = m_eQThumbBoxHPF.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_eQThumbBoxLPF_SelectionChanged(object sender, RoutedEventArgs e)
        {
            m_lpfPlot.Visibility = m_eQThumbBoxLPF.Selected ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Mouse and touch both go through PressThumbButton, so either input on a thumb box has the
        /// same effect.
        /// </summary>
        private void m_ThumbBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PressThumbButton(sender);
        }

        private void m_ThumbBox_TouchDown(object sender, TouchEventArgs e)
        {
            PressThumbButton(sender);
        }

        /// <summary>
        /// Compares the sender by reference against each thumb box and presses the button that
        /// pairs with it. A sender that matches none of the ten boxes does nothing.
        /// </summary>
        private void PressThumbButton(object thumbBox)
        {
            if (thumbBox == m_eQThumbBox1)
            {
                m_thumb1Button.Press();
            }
            else if (thumbBox == m_eQThumbBox2)
            {
                m_thumb2Button.Press();
            }
            else if (thumbBox == m_eQThumbBox3)
            {
                m_thumb3Button.Press();
            }
            else if (thumbBox == m_eQThumbBox4)
            {
                m_thumb4Button.Press();
            }
            else if (thumbBox == m_eQThumbBox5)
            {
                m_thumb5Button.Press();
            }
            else if (thumbBox == m_eQThumbBox6)
            {
                m_thumb6Button.Press();
            }
            else if (thumbBox == m_eQThumbBox7)
            {
                m_thumb7Button.Press();
            }
            else if (thumbBox == m_eQThumbBox8)
            {
                m_thumb8Button.Press();
            }
            else if (thumbBox == m_eQThumbBoxHPF)
            {
                m_hpThumbButton.Press();
            }
            else if (thumbBox == m_eQThumbBoxLPF)
            {
                m_lpThumbButton.Press();
            }
        }

        #endregion

        #region InLeds
        /// <summary>
        /// An LED that is on hides its mark, and an LED that is off shows it, which is the inverse
        /// of the selection handlers. Each of the ten LED handlers follows this rule.
        /// </summary>
        private void m_thumb1In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb1InMark.Visibility = m_thumb1In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb2In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb2InMark.Visibility = m_thumb2In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb3In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb3InMark.Visibility = m_thumb3In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb4In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb4InMark.Visibility = m_thumb4In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb5In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb5InMark.Visibility = m_thumb5In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb6In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb6InMark.Visibility = m_thumb6In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb7In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb7InMark.Visibility = m_thumb7In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_thumb8In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_thumb8InMark.Visibility = m_thumb8In.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_hpThumbIn_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_hpThumbInMark.Visibility = m_hpThumbIn.LedState ? Visibility.Hidden : Visibility.Visible;
        }

        private void m_lpThumbIn_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_lpThumbInMark.Visibility = m_lpThumbIn.LedState ? Visibility.Hidden : Visibility.Visible;
        }


        /// <summary>
        /// Reads both LEDs whatever the sender is, so it can serve either one. The combined plot is
        /// hidden only when both are on. For example, m_graphsIn1 on and m_graphsIn2 off leaves it
        /// Visible.
        /// </summary>
        private void GraphsInStateChanged(object sender, RoutedEventArgs e)
        {
            m_graphPlot.Visibility = m_graphsIn1.LedState && m_graphsIn2.LedState ? Visibility.Hidden : Visibility.Visible;
        }
        #endregion

    }
}
