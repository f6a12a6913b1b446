/*
 * Builds one EQ display out of several graph children that all share a single MultiEQGraphCalc
 * created in the constructor, together with thumb panels, thumb boxes, LED toggles and buttons
 * declared in the XAML part. Dependency properties for grid colour, scale, plot colour and point
 * count pass each change on to the matching children, and PlotPoints also resizes the shared
 * calculator's frequency grid. Event handlers link thumb-box selection to which graph is shown,
 * clicks or touches on a thumb box to pressing a paired button, and LED states to the visibility
 * of colour indicators, icons and the PEQ graph. SimpleDisplay and Iconify both write the
 * visibility of some of the same indication elements, so the order in which they run decides the
 * final state.
 */
namespace PRIRORA.BrariTor.CompoundControls
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Resources;
    using System.Windows.Markup;

    /// <summary>
    /// A user control that puts together the EQ graphs, the thumb boxes and
    /// the bypass buttons into one coherent interface.
    /// </summary>
    public partial class EQControl : UserControl, IComponentConnector
    {
        #region Class-specific members

        /// <summary>
        /// One calculator instance is handed to all eight graph children, so a change made through
        /// it, such as SetFreqRange, affects every graph at once.
        /// </summary>
        private DisplayUtils.MultiEQGraphCalc m_calculator;

        /// <summary>
        /// Read by Iconify, which returns early while this is true so that it does not undo the
        /// Hidden state set by the SimpleDisplay setter.
        /// </summary>
        private bool m_simpleDisplay;

        /// <summary>
        /// Whether only the simple display is shown, without the indications.
        /// </summary>
        public bool SimpleDisplay
        {
            get { return m_simpleDisplay; }
            set
            {
                // The field is stored before Iconify runs, because Iconify reads it to decide
                // whether to touch the icons at all.
                m_simpleDisplay = value;
                // make the indications.
                Visibility visibleOrNot = (m_simpleDisplay) ? Visibility.Hidden : Visibility.Visible;
                // Hidden keeps each element's layout space, so switching to the simple display
                // does not shift the rest of the layout. All six elements get the same value in
                // one chained assignment.
                NoBypass.Visibility = Hp_freq.Visibility = Hp_q.Visibility = ColorIndicate.Visibility = Eq_type.Visibility = Lp_freq.Visibility = visibleOrNot;
                // When switching back to the full display, all six elements were just made
                // Visible; Iconify may then collapse Hp_q, Eq_type, ColorIndicate and Lp_freq
                // again if none of the four EQ buttons has its LED on. NoBypass and Hp_freq stay
                // Visible.
                Iconify();

            }
        }

        /// <summary>
        /// Lower and upper bounds of the frequency range, passed to the calculator both in the
        /// constructor and whenever PlotPoints changes, so both calls use the same range.
        /// </summary>
        private double m_freqRangeStart = 17;
        private double m_freqRangeEnd = 23000;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EQControl()
        {
            // create & set the calculator.
            m_calculator = new DisplayUtils.MultiEQGraphCalc(m_freqRangeStart, m_freqRangeEnd, 200, 7, true, false, 180.0);

            // The children named in XAML only exist after InitializeComponent, so the calculator
            // can be created before it but must be assigned to them after it. Assigning earlier
            // would dereference null fields.
            InitializeComponent();

            // set the calculator.
            PEQ.MultiGraphCalc = m_calculator;
            GEQ.MultiGraphCalc = m_calculator;
            HPF.MultiGraphCalc = m_calculator;
            LPF.MultiGraphCalc = m_calculator;
            LuFS.MultiGraphCalc = m_calculator;
            Meter.MultiGraphCalc = m_calculator;
            Gate.MultiGraphCalc = m_calculator;
            Compressor.MultiGraphCalc = m_calculator;
        }

        #endregion

        #region Dependency properties
        // The grid color defines the color of the graph grid lines.
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register( "GridColor"
                                                                                                 , typeof(Brush)
                                                                                                 , typeof(EQControl)
                                                                                                 , new FrameworkPropertyMetadata( Brushes.Transparent
                                                                                                                                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                                                                                                                                , new PropertyChangedCallback(OnGridColorPropertyChanged)));

        /// <summary>
        /// Reads the new value back through the CLR property rather than from e; inside the
        /// callback the two are the same. Both thumb panels always get the same brush.
        /// </summary>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // get the owner as an object of my type.
            EQControl ctrl = (EQControl)source;

            // get the new value.
            Brush value = ctrl.GridColor;

            ctrl.EQ_Thumbs.GridColor = value;
            ctrl.Dynamics_Thumbs.GridColor = value;

        }
        /// <summary>
        /// The default is Brushes.Transparent, so until a brush is set the grid lines are not
        /// visible.
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)this.GetValue(GridColorProperty); }
            set { this.SetValue(GridColorProperty, (object)value); }
        }

        // The show scale defines whether or not the graph grid is accompanied by a scale depicting the values in dB.
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register( "ShowScale"
                                                                                                 , typeof(bool)
                                                                                                 , typeof(EQControl)
                                                                                                 , new FrameworkPropertyMetadata( false
                                                                                                                                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                                                                                                                                , new PropertyChangedCallback(OnShowScalePropertyChanged)));

        /// <summary>
        /// The scale flag is copied to both thumb panels; the graph children are not told about it.
        /// </summary>
        private static void OnShowScalePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // get the owner as an object of my type.
            EQControl ctrl = (EQControl)source;

            // get the new value.
            bool value = ctrl.ShowScale;

            ctrl.EQ_Thumbs.ShowScale = value;
            ctrl.Dynamics_Thumbs.ShowScale = value;

        }
        public bool ShowScale
        {
            get { return (bool)this.GetValue(ShowScaleProperty); }
            set { this.SetValue(ShowScaleProperty, (object)value); }
        }

        // Set the color of the curve plot
        public static readonly DependencyProperty PlotColorProperty = DependencyProperty.Register( "PlotColor"
                                                                                                 , typeof(Brush)
                                                                                                 , typeof(EQControl)
                                                                                                 , new FrameworkPropertyMetadata( Brushes.Transparent
                                                                                                                                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                                                                                                                                , new PropertyChangedCallback(OnPlotColorPropertyChanged)));

        /// <summary>
        /// Only PEQ and GEQ take the plot colour as their Foreground; the other graph children keep
        /// their own.
        /// </summary>
        private static void OnPlotColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // get the owner as an object of my type.
            EQControl ctrl = (EQControl)source;

            // get the new value.
            Brush value = ctrl.PlotColor;

            ctrl.PEQ.Foreground = value;
            ctrl.GEQ.Foreground = value;
        }
        public Brush PlotColor
        {
            get { return (Brush)this.GetValue(PlotColorProperty); }
            set { this.SetValue(PlotColorProperty, (object)value); }
        }

        // Sets the amount of data points that will be calculated for plotting the curve.
        public static readonly DependencyProperty PlotPointsProperty = DependencyProperty.Register( "PlotPoints"
                                                                                                  , typeof(int)
                                                                                                  , typeof(EQControl)
                                                                                                  , new FrameworkPropertyMetadata( 3
                                                                                                                                 , new PropertyChangedCallback(PlotPointsPropertyChanged)));

        /// <summary>
        /// Copies the point count to all eight graph children and then rebuilds the shared
        /// calculator's frequency grid with the same count over 17 to 23000, so the children and
        /// the calculator agree on the number of points. WPF calls this only when the value
        /// actually changes, so while PlotPoints stays at its default of 3 the calculator keeps the
        /// 200 points it was given in the constructor; setting PlotPoints to 3 explicitly does not
        /// fire it either.
        /// </summary>
        private static void PlotPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // get the owner as an object of my type.
            EQControl ctrl = (EQControl)source;

            // get the new value.
            int value = ctrl.PlotPoints;

            // set it on the children.
            ctrl.PEQ.PointCount = value;
            ctrl.GEQ.PointCount = value;
            ctrl.HPF.PointCount = value;
            ctrl.LPF.PointCount = value;
            ctrl.LuFS.PointCount = value;
            ctrl.Meter.PointCount = value;
            ctrl.Gate.PointCount = value;
            ctrl.Compressor.PointCount = value;

            // sort out the calculator too.
            ctrl.m_calculator.SetFreqRange(ctrl.m_freqRangeStart, ctrl.m_freqRangeEnd, value);
        }

        /// <summary>
        /// PlotPoints is registered without BindsTwoWayByDefault, unlike the other three
        /// properties, so a binding to it is one-way unless the binding asks otherwise.
        /// </summary>
        public int PlotPoints
        {
            get { return (int)this.GetValue(PlotPointsProperty); }
            set { this.SetValue(PlotPointsProperty, value); }
        }


        #endregion

        #region Event Handlers
        #region Window control

        #region EventHandlers

        /// <summary>
        /// Pushes GridColor to both thumb panels again once the control has loaded. The changed
        /// callback only runs on a change, so a value that never changes from the default
        /// Transparent reaches the panels only through this handler.
        /// </summary>
        private void EQ_Loaded(object sender, RoutedEventArgs e)
        {
            EQ_Thumbs.GridColor = GridColor;
            Dynamics_Thumbs.GridColor = GridColor;
        }


        /// <summary>
        /// Each of the six SelectionChanged handlers below pairs one thumb box with one graph:
        /// selected shows the graph, deselected hides it with Hidden, so the graph keeps its place
        /// in the layout.
        /// </summary>
        private void EQ_eqThumbBox1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBox1.Selected)
            {
                LuFS.Visibility = Visibility.Visible;
            }
            else
            {
                LuFS.Visibility = Visibility.Hidden;
            }
        }

        private void EQ_eqThumbBox2_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBox2.Selected)
            {
                Meter.Visibility = Visibility.Visible;
            }
            else
            {
                Meter.Visibility = Visibility.Hidden;
            }
        }

        private void EQ_eqThumbBox3_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBox3.Selected)
            {
                Gate.Visibility = Visibility.Visible;
            }
            else
            {
                Gate.Visibility = Visibility.Hidden;
            }
        }

        private void EQ_eqThumbBox4_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBox4.Selected)
            {
                Compressor.Visibility = Visibility.Visible;
            }
            else
            {
                Compressor.Visibility = Visibility.Hidden;
            }
        }

        private void EQ_eqThumbBoxHPF_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBoxHPF.Selected)
            {
                HPF.Visibility = Visibility.Visible;
            }
            else
            {
                HPF.Visibility = Visibility.Hidden;
            }
        }

        private void EQ_eqThumbBoxLPF_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (EQ_eqThumbBoxLPF.Selected)
            {
                LPF.Visibility = Visibility.Visible;
            }
            else
            {
                LPF.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mouse and touch both go through DeleteChild, so a left click and a touch on the same
        /// thumb box press the same button.
        /// </summary>
        void EQ_ThumbBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // if the click was detected on my thumbs, press the matching button.
            DeleteChild(sender);
        }

        /// <summary>
        /// Same routing as the mouse handler; the event arguments are not used.
        /// </summary>
        void EQ_ThumbBox_TouchDown(object sender, TouchEventArgs e)
        {
            // if the touch was detected on my thumbs, press the matching button.
            DeleteChild(sender);
        }

        /// <summary>
        /// This method presses the button that belongs to the
        /// thumb box that was clicked.
        /// </summary>
        /// <param name="sender">The sender thumbbox.</param>
        private void DeleteChild(object sender)
        {
            // The thumb box is found by reference equality with the sender. A sender that matches
            // none of the six boxes falls through and presses nothing.
            if (sender == EQ_eqThumbBox1)
            {
                // Each thumb box presses a fixed button: box 1 presses buttonLPF, box 2
                // buttonMeter, box 3 buttonGate, box 4 buttonCompressor, the HPF box buttonLuFS
                // and the LPF box buttonGEQ. The LED handlers below use the same pairing of
                // buttons.
                buttonLPF.Press();
            }
            else if (sender == EQ_eqThumbBox2)
            {
                buttonMeter.Press();
            }
            else if (sender == EQ_eqThumbBox3)
            {
                buttonGate.Press();
            }
            else if (sender == EQ_eqThumbBox4)
            {
                buttonCompressor.Press();
            }
            else if (sender == EQ_eqThumbBoxHPF)
            {
                buttonLuFS.Press();
            }
            else if (sender == EQ_eqThumbBoxLPF)
            {
                buttonGEQ.Press();
            }
        }

        #endregion
        #endregion

        #region LEDs

        /// <summary>
        /// Each of the six LED handlers hides one colour indicator while its LED is on. Otherwise
        /// the indicator copies the paired button's Visibility at that moment; a later change to
        /// the button's visibility is not followed until the LED changes again.
        /// </summary>
        private void m_thumb1In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // The comparison with true means only a true state hides the indicator; any other
            // state takes the else branch.
            if (m_thumb1In.LedState == true)
            {
                ColorIndicateOne.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateOne.Visibility = buttonLPF.Visibility;
            }
        }

        private void m_thumb2In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (m_thumb2In.LedState == true)
            {
                ColorIndicateTwo.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateTwo.Visibility = buttonMeter.Visibility;
            }
        }

        private void m_thumb3In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (m_thumb3In.LedState == true)
            {
                ColorIndicateThree.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateThree.Visibility = buttonGate.Visibility;
            }
        }

        private void m_thumb4In_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (m_thumb4In.LedState == true)
            {
                ColorIndicateFour.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateFour.Visibility = buttonCompressor.Visibility;
            }
        }

        private void m_hpThumbIn_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (m_hpThumbIn.LedState == true)
            {
                ColorIndicateFive.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateFive.Visibility = buttonLuFS.Visibility;
            }
        }

        private void m_lpThumbIn_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (m_lpThumbIn.LedState == true)
            {
                ColorIndicateSix.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorIndicateSix.Visibility = buttonGEQ.Visibility;
            }
        }

        #endregion

        #region Bypass buttons

        #region EventHandlers
        /// <summary>
        /// Any change to the threshold or dynamics LED re-evaluates whether the PEQ graph is shown.
        /// </summary>
        private void GraphsInStateChanged(object sender, RoutedEventArgs e)
        {
            SetGraphsVisibility();
        }

        /// <summary>
        /// The EQ and filter LED handlers both just rerun Iconify, so the icons follow whichever
        /// button's state changed.
        /// </summary>
        private void Eqthumb_LedStateChanged(object sender, RoutedEventArgs e)
        {
            Iconify();
        }

        private void Filterthumb_LedStateChanged(object sender, RoutedEventArgs e)
        {
            Iconify();
        }

        #endregion Event Handlers

        /// <summary>
        /// Shows or collapses four indication icons according to the LED states of four buttons; it
        /// is skipped entirely while the simple display is on.
        /// </summary>
        private void Iconify()
        {

            // Without this return, a button state change would make the icons Visible again while
            // the simple display is meant to keep them Hidden.
            if (m_simpleDisplay)
            {
                return;
            }

            // Only buttonLPF, buttonMeter, buttonGate and buttonCompressor count; buttonLuFS and
            // buttonGEQ do not affect the icons. For example, with only buttonGate's LED on, state
            // is true and the four icons become Visible; with all four off they become Collapsed.
            bool state = buttonLPF.BoolLedState || buttonMeter.BoolLedState || buttonGate.BoolLedState || buttonCompressor.BoolLedState;
            Visibility iconVisibility = (state) ? Visibility.Visible : Visibility.Collapsed;
            // Collapsed, unlike the Hidden used by the simple display, frees the icons' layout
            // space. NoBypass and Hp_freq are not changed here.
            Hp_q.Visibility = Eq_type.Visibility = ColorIndicate.Visibility = Lp_freq.Visibility = iconVisibility;
        }

        private void SetGraphsVisibility()
        {
            // PEQ is hidden only when both the threshold and the dynamics LED are true; if either
            // is in any other state, PEQ is shown.
            if (TresholdThumb.LedState == true && DynLedThumb.LedState == true)
            {
                PEQ.Visibility = Visibility.Hidden;
            }
            else
            {
                PEQ.Visibility = Visibility.Visible;
            }
        }
        #endregion
        #endregion

    }
}
