namespace PRIRORA.BrariTor.CompoundControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using PRIRORA.DisplayUtils;
    using PRIRORA.BrariTor.Views;
    using PRIRORA.WpfCustomControls;

    public partial class AllPassControl : UserControl
    {
        private MultiEQGraphCalc m_eqGraphCalc;
        /// <summary>
        /// The plot spans 17 to 23000. The same bounds are passed again whenever PlotPoints
        /// changes, so only the point count moves.
        /// </summary>
        private double m_minimalFrequency = 17;
        private double m_maximalFrequency = 23000;
        private bool m_simpleDisplay;

        /// <summary>
        /// Identifies the GridColor dependency property.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor",
            typeof(Brush),
            typeof(AllPassControl),
            new FrameworkPropertyMetadata(
                Brushes.Transparent,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnGridColorPropertyChanged));

        /// <summary>
        /// Identifies the PlotColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PlotColorProperty = DependencyProperty.Register(
            "PlotColor",
            typeof(Brush),
            typeof(AllPassControl),
            new FrameworkPropertyMetadata(
                Brushes.Transparent,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnPlotColorPropertyChanged));

        /// <summary>
        /// Identifies the PlotPoints dependency property.
        /// </summary>
        public static readonly DependencyProperty PlotPointsProperty = DependencyProperty.Register(
            "PlotPoints",
            typeof(int),
            typeof(AllPassControl),
            new FrameworkPropertyMetadata(3, PlotPointsPropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="AllPassControl"/> class.
        /// </summary>
        public AllPassControl()
        {
            // The calculator is built before InitializeComponent so it exists when the two plot
            // views receive it just below. It starts with 200 points, not the PlotPoints default
            // of 3. The PlotPoints callback does not run for a default value, so the calculator
            // keeps 200 points until PlotPoints is set explicitly.
            m_eqGraphCalc = new MultiEQGraphCalc(m_minimalFrequency, m_maximalFrequency, 200, 1, false, true, 180);
            InitializeComponent();
            m_nameList.MultiGraphCalc = m_eqGraphCalc;
            m_dataList.MultiGraphCalc = m_eqGraphCalc;
            // These calls must follow InitializeComponent because they read the named LEDs and set
            // visibility on named elements. They set the first state from the LEDs, since the
            // change handlers only run on later state changes.
            UpdateDigitalGraphVisibility();
            UpdateThirdOrderVisibility();
        }

        /// <summary>
        /// Gets or sets a value indicating whether simple display is enabled.
        /// </summary>
        public bool SimpleDisplay
        {
            get { return m_simpleDisplay; }

            set
            {
                m_simpleDisplay = value;
                // Collapsing FilterContainer hides the third-order items whatever their own
                // Visibility is. The setter leaves their Visibility alone, so turning simple
                // display off shows them again as the third-order LED last set them.
                m_thumbGeneralWindow.ShowScale = !m_simpleDisplay;
                FilterContainer.Visibility = m_simpleDisplay ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles the OnGridColorPropertyChanged event of the AllPassControl control.
        /// </summary>
        /// <param name="source">The source of this event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AllPassControl control = (AllPassControl)source;
            // Both windows must get the same grid brush. The callback does not run while GridColor
            // keeps its Transparent default, so AllPass_Loaded pushes the value once more.
            control.m_filterOptionsWindow.GridColor = control.GridColor;
            control.m_thumbGeneralWindow.GridColor = control.GridColor;
        }

        /// <summary>
        /// Gets or sets the color of the grid.
        /// </summary>
        /// <value>
        /// The color of the grid.
        /// </value>
        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// Handles the OnPlotColorPropertyChanged event of the AllPassControl control.
        /// </summary>
        /// <param name="source">The source of this event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnPlotColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AllPassControl control = (AllPassControl)source;
            // Only m_dataList follows PlotColor, and m_nameList keeps its own Foreground.
            control.m_dataList.Foreground = control.PlotColor;
        }

        /// <summary>
        /// Gets or sets the color of the plot line.
        /// </summary>
        /// <value>
        /// The color of the plot.
        /// </value>
        public Brush PlotColor
        {
            get { return (Brush)GetValue(PlotColorProperty); }
            set { SetValue(PlotColorProperty, value); }
        }

        /// <summary>
        /// Handles the PlotPointsPropertyChanged event of the AllPassControl control.
        /// </summary>
        /// <param name="source">The source of this event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void PlotPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AllPassControl control = (AllPassControl)source;
            // Both views and the calculator must use the same point count. If they differ, the
            // views and the calculated data no longer line up.
            control.m_nameList.PointCount = control.PlotPoints;
            control.m_dataList.PointCount = control.PlotPoints;
            control.m_eqGraphCalc.SetFreqRange(
                control.m_minimalFrequency,
                control.m_maximalFrequency,
                control.PlotPoints);
        }

        /// <summary>
        /// Gets or sets the count of points of the line.
        /// </summary>
        /// <value>
        /// The count of points.
        /// </value>
        public int PlotPoints
        {
            get { return (int)GetValue(PlotPointsProperty); }
            set { SetValue(PlotPointsProperty, value); }
        }

        /// <summary>
        /// Handles the Loaded event of the AllPassControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void AllPass_Loaded(object sender, RoutedEventArgs e)
        {
            // This covers a GridColor that was never changed from its default, where
            // OnGridColorPropertyChanged never fired.
            m_filterOptionsWindow.GridColor = GridColor;
            m_thumbGeneralWindow.GridColor = GridColor;
        }

        /// <summary>
        /// Handles the LedStateChanged event of the m_thumbIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void m_thumbIn_LedStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateDigitalGraphVisibility();
        }

        /// <summary>
        /// Handles the LedStateChanged event of the order LED.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void m_secondOrderLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateThirdOrderVisibility();
        }

        /// <summary>
        /// Handles the PreviewTouchDown event of the m_ThumbBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void m_ThumbBox_TouchDown(object sender, TouchEventArgs e)
        {
            // Touch and left mouse both lead to the same press of m_hardLed.
            PressHardLed(sender);
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the m_ThumbBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void m_ThumbBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PressHardLed(sender);
        }

        /// <summary>
        /// Handles the Press operation for EQThumbBox.
        /// This function executes when the user touches the EQThumbBox.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        private void PressHardLed(object sender)
        {
            m_hardLed.Press();
        }

        /// <summary>
        /// Updates the visibility of the digital graph.
        /// </summary>
        private void UpdateDigitalGraphVisibility()
        {
            // When m_thumbIn is on, the digital graph stays collapsed whatever the frequency thumb
            // shows.
            if (m_thumbIn.LedState) 
            {
                m_digitalGraph.Visibility = Visibility.Collapsed; 
                return; 
            }

            // IsVisible is false until the thumb is shown in a loaded visual tree, so the call
            // from the constructor always collapses the graph. This method runs only from the
            // constructor and on m_thumbIn changes, so the graph does not follow later visibility
            // changes of m_frequencyThumb.
            m_digitalGraph.Visibility = m_frequencyThumb.IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the visibility of the third order settings.
        /// This function either collapse or display buttons in case of a third order.
        /// </summary>
        private void UpdateThirdOrderVisibility()
        {
            // The three third-order elements are always shown or collapsed together, driven only
            // by m_thirdOrderLed.
            if (m_thirdOrderLed.LedState) 
            {
                m_thirdOrderBank.Visibility = Visibility.Visible;
                m_genLabel.Visibility = Visibility.Visible;
                m_thirdOrder.Visibility = Visibility.Visible;
                return; 
            }
 
            m_thirdOrderBank.Visibility = Visibility.Collapsed;
            m_genLabel.Visibility = Visibility.Collapsed;
            m_thirdOrder.Visibility = Visibility.Collapsed;
        }
    }
}
