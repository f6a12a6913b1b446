/*
 * Sizes and places the rectangle m_panRange so that it pictures a panner's width, pan, depth and
 * front/rear values from a PannerViewModel found in the DataContext. DataContextChanged moves the
 * event handlers from the old view model to the new one. LeftRight and Width events call
 * UpdatePanPlot, FrontRear and Depth events call UpdatePanPlotVertical, and OnRenderSizeChanged
 * calls both. The horizontal update sets Width and the right margin while keeping the top margin,
 * and the vertical update sets Height and the top margin while keeping the right margin, so the
 * two share m_panRange.Margin. Each horizontal update also recolours the two arrows and shows or
 * hides them through SetShowArrowsByColor.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.ViewModel;

#endregion Using Directives

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for PanPlotControl.xaml
    /// </summary>
    internal partial class PanPlotControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Control positions run from 0 to 10. The horizontal plot treats the midpoint, 5, as the
        /// narrowest width, and the vertical plot treats 10 as the full height.
        /// </summary>
        private const double MinControlPosition = 0;
        private const double MaxControlPosition = 10;

        /// <summary>
        /// Loaded once by the static constructor and shared by every instance.
        /// </summary>
        private static readonly SolidColorBrush s_redBrush;
        private static readonly SolidColorBrush s_greenBrush;

        /// <summary>
        /// True when the last width control position was 5 or less. It makes SetShowArrowsByColor
        /// pick red instead of green.
        /// </summary>
        private bool m_LimitReached;
        /// <summary>
        /// A border offset equal to 5% of ActualHeight, floored, with a minimum of 3. Both size
        /// formulas add it, so the rectangle never shrinks below it.
        /// </summary>
        private int m_OffsetBorderThick;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// TryFindResource returns null for a missing key instead of throwing, so a missing brush
        /// leaves that arrow fill null. Application.Current must exist when the type is first used.
        /// </summary>
        static PanPlotControl()
        {
            // Retrieve the arrowhead brushes from the application resources.
            s_redBrush = (SolidColorBrush)Application.Current.TryFindResource("RedPanArrowBrush");

            s_greenBrush = (SolidColorBrush)Application.Current.TryFindResource("GreenPanArrowBrush");
        }

        /// <summary>
        /// DataContextChanged does all the view model wiring; Loaded only sets the border offset
        /// once.
        /// </summary>
        public PanPlotControl()
        {
            InitializeComponent();

            Loaded += PanPlotControl_Loaded;
            DataContextChanged += PanPlotControl_DataContextChanged;
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// The pan panner view model.
        /// </summary>
        private PannerViewModel mPannerViewModel;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds the view model whose events are currently handled. It is null until a
        /// PannerViewModel arrives as DataContext, and every update returns early while it is null.
        /// </summary>
        private PannerViewModel PannerViewModel
        {
            get
            {
                return mPannerViewModel;
            }
            set
            {
                mPannerViewModel = value;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Arrow width dependency property declaration
        /// </summary>
        public static readonly DependencyProperty ArrowWidthProperty =
            DependencyProperty.Register(
            "ArrowWidth", typeof(double), typeof(PanPlotControl),
            new PropertyMetadata(20.0));

        public static readonly DependencyProperty GridLinesProperty =
            DependencyProperty.Register(
            "GridLines", typeof(int), typeof(PanPlotControl),
            new PropertyMetadata(2));

        /// <summary>
        /// The horizontal limit property.
        /// </summary>
        public static readonly DependencyProperty HorizontalLimitProperty =
            DependencyProperty.Register(
                "HorizontalLimit",
                typeof(double),
                typeof(PanPlotControl),
                new UIPropertyMetadata(0.0));

        /// <summary>
        /// PlotStrokeWidth dependency property declaration
        /// </summary>
        public static readonly DependencyProperty PlotStrokeWidthProperty =
            DependencyProperty.Register(
            "PlotStrokeWidth", typeof(double), typeof(PanPlotControl),
            new PropertyMetadata(0.0));

        /// <summary>
        /// Show the arrows in horizontal pan planels.
        /// </summary>
        public static readonly DependencyProperty ShowArrowsProperty =
            DependencyProperty.Register(
                "ShowArrows",
                typeof(bool),
                typeof(PanPlotControl),
                new PropertyMetadata(false));

        /// <summary>
        /// The arrow width.
        /// </summary>
        public double ArrowWidth
        {
            get
            {
                return (double)GetValue(ArrowWidthProperty);
            }
            set
            {
                SetValue(ArrowWidthProperty, value);
            }
        }

        public int GridLines
        {
            get
            {
                return (int)GetValue(GridLinesProperty);
            }
            set
            {
                SetValue(GridLinesProperty, value);
            }
        }

        /// <summary>
        /// HorizontalLimit property
        /// </summary>
        public double HorizontalLimit
        {
            // Written by UpdatePanPlot as half the rectangle's width minus the border offset, or 0
            // when the width input is not valid.
            get { return (double)GetValue(HorizontalLimitProperty); }
            set { SetValue(HorizontalLimitProperty, value); }
        }

        /// <summary>
        /// Plot stroke width dependency property
        /// </summary>
        public double PlotStrokeWidth
        {
            get
            {
                return (double)GetValue(PlotStrokeWidthProperty);
            }
            set
            {
                SetValue(PlotStrokeWidthProperty, value);
            }
        }

        /// <summary>
        /// The show arrows.
        /// </summary>
        public bool ShowArrows
        {
            // Read only when SetShowArrowsByColor runs. It has no change callback, so setting it
            // alone does not update the arrows.
            get
            {
                return (bool)GetValue(ShowArrowsProperty);
            }
            set
            {
                SetValue(ShowArrowsProperty, value);
            }
        }

        #endregion Dependency Properties

        #endregion Properties
        #region Event Handlers

        /// <summary>
        /// Removes itself after the first run, so later loads do not recompute the offset;
        /// OnRenderSizeChanged recomputes it on every resize instead.
        /// </summary>
        private void PanPlotControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetBorderThicknessOffset();
            Loaded -= PanPlotControl_Loaded;
        }

        /// <summary>
        /// Handlers are added on each change to a PannerViewModel and removed from the earlier
        /// one. Width and pan changes resize horizontally, and depth and front/rear changes resize
        /// vertically.
        /// </summary>
        private void PanPlotControl_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // The old value may be null or of another type, in which case there is nothing to
            // detach.
            var oldViewModel = e.OldValue as PannerViewModel;

            if (oldViewModel != null)
            {
                oldViewModel.LeftRight.RealValueViewModel.Value.MaximumChanged -= UpdatePanPlot;
                oldViewModel.LeftRight.RealValueViewModel.Value.InputValueChanged -= UpdatePanPlot;
                oldViewModel.LeftRight.RealValueViewModel.Value.ValueChanged -= UpdatePanPlot;
                oldViewModel.Width.RealValueViewModel.Value.InputValueChanged -= UpdatePanPlot;
                oldViewModel.Width.RealValueViewModel.InputValidityChanged -= UpdatePanPlot;
                oldViewModel.Width.RealValueViewModel.OutputValidityChanged -= UpdatePanPlot;
                oldViewModel.Width.RealValueViewModel.Value.ValueChanged -= UpdatePanPlot;
                oldViewModel.FrontRear.RealValueViewModel.Value.MaximumChanged -= UpdatePanPlotVertically;
                oldViewModel.FrontRear.RealValueViewModel.Value.InputValueChanged -= UpdatePanPlotVertically;
                oldViewModel.FrontRear.RealValueViewModel.Value.ValueChanged -= UpdatePanPlotVertically;
                oldViewModel.FrontRear.RealValueViewModel.InputValidityChanged -= UpdatePanPlotVertically;
                oldViewModel.Depth.RealValueViewModel.Value.ControlPositionChanged -= UpdatePanPlotVertically;
                oldViewModel.Depth.RealValueViewModel.Value.ValueChanged -= UpdatePanPlotVertically;
                oldViewModel.Depth.RealValueViewModel.InputValidityChanged -= UpdatePanPlotVertically;
                oldViewModel.Depth.RealValueViewModel.OutputValidityChanged -= UpdatePanPlotVertically;
            }

            // If the new DataContext is not a PannerViewModel, no handlers are attached and the
            // PannerViewModel field keeps its previous reference.
            var plotViewModel = DataContext as PannerViewModel;

            if (plotViewModel == null)
            {
                return;
            }

            PannerViewModel = plotViewModel;

            // Each subscription below mirrors one removal above. An event added or dropped in one
            // list must be changed in the other too, or handlers will pile up or stay attached to
            // an old view model.
            PannerViewModel.LeftRight.RealValueViewModel.Value.MaximumChanged +=
                UpdatePanPlot;

            PannerViewModel.LeftRight.RealValueViewModel.Value.InputValueChanged +=
                UpdatePanPlot;

            PannerViewModel.LeftRight.RealValueViewModel.Value.ValueChanged +=
                UpdatePanPlot;

            PannerViewModel.Width.RealValueViewModel.Value.InputValueChanged +=
               UpdatePanPlot;

            PannerViewModel.Width.RealValueViewModel.InputValidityChanged +=
                UpdatePanPlot;

            PannerViewModel.Width.RealValueViewModel.OutputValidityChanged +=
                UpdatePanPlot;

            PannerViewModel.Width.RealValueViewModel.Value.ValueChanged +=
                UpdatePanPlot;

            // FrontRear and Depth events go to the vertical update, which is the only place Height
            // and the top margin are set.
            PannerViewModel.FrontRear.RealValueViewModel.Value
                .MaximumChanged += UpdatePanPlotVertically;

            PannerViewModel.FrontRear.RealValueViewModel.Value.InputValueChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.FrontRear.RealValueViewModel.Value.ValueChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.FrontRear.RealValueViewModel.InputValidityChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.Depth.RealValueViewModel.Value.ControlPositionChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.Depth.RealValueViewModel.Value.ValueChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.Depth.RealValueViewModel.InputValidityChanged +=
                UpdatePanPlotVertically;

            PannerViewModel.Depth.RealValueViewModel.OutputValidityChanged +=
                UpdatePanPlotVertically;
        }

        /// <summary>
        /// The sender is ignored: whichever event fired, the width's current control position is
        /// used.
        /// </summary>
        private void UpdatePanPlot(object sender, EventArgs e)
        {
            UpdatePanPlot(PannerViewModel.Width.RealValueViewModel.Value.ControlPosition);
        }

        /// <summary>
        /// Likewise ignores the sender and reads the depth's current control position.
        /// </summary>
        private void UpdatePanPlotVertically(object sender, EventArgs e)
        {
            UpdatePanPlotVertical(PannerViewModel.Depth.RealValueViewModel.Value.ControlPosition);
        }

        #endregion Event Handlers
        #region Methods

        /// <summary>
        /// Centers the display slider to accurately convey the pan and width.
        /// </summary>
        /// <param name="position">
        /// The position.
        /// </param>
        private void UpdatePanPlot(double position)
        {
            if (PannerViewModel == null)
            {
                return;
            }

            double halfRange = Math.Abs(MaxControlPosition) / 2.0;

            // This stops the control from crashing on intialization
            if (halfRange == 0)
            {
                return;
            }

            // Keeps the top margin that the vertical update last set.
            double height = m_panRange.Margin.Top;

            // Uses the raw position before validity is checked. For example, 5 sets the flag and
            // 7.5 clears it.
            m_LimitReached = !(position > Math.Abs(MaxControlPosition) / 2.0);

            // When the width output is not valid, the position becomes the midpoint, which gives
            // the narrowest rectangle, one border offset wide.
            position = PannerViewModel.Width.RealValueViewModel.OutputValid ==
                       PRIRORA.NetworkTypes.OutputValidity.Valid
                    ? Math.Abs(position) : halfRange;

            // Width is smallest at position 5 and full at 0 or 10. For example, with ActualWidth
            // 200 and offset 10, position 7.5 gives 2.5 * 190 / 5 + 10 = 105, position 5 gives 10,
            // and position 10 gives 200.
            m_panRange.Width = Math.Abs(halfRange - position)
                              * (ActualWidth - m_OffsetBorderThick) / halfRange
                              + m_OffsetBorderThick;

            // Continuing the example, a width of 105 with offset 10 gives 47.5.
            HorizontalLimit = PannerViewModel.Width.RealValueViewModel.InputValid ==
                              PRIRORA.NetworkTypes.InputValidity.Valid ?
                                (m_panRange.Width - m_OffsetBorderThick) / 2 : 0.0;

            // Calculate the offset position of the display controller from
            // the pan position.
            double maximum = PannerViewModel.LeftRight.RealValueViewModel.Value.Maximum;

            // Skipped when the rectangle already fills the width, so there is no room to shift it,
            // or when the pan maximum is 0, which would divide by zero below. In either case the
            // right margin is reset to 0.
            if (m_panRange.Width != ActualWidth && maximum != 0)
            {
                
                double position2 =
                    PannerViewModel.LeftRight.RealValueViewModel.Value.InputValue;

                // Maps the pan input onto the inner width: an input equal to maximum gives offset
                // / 2, and 0 gives the middle. Half the rectangle is then subtracted so that its
                // centre sits at that point. For example, maximum 100, input 0, width 200, offset
                // 10 and rectangle 105 give 100 * 190 / 200 + 5 - 52.5 = 47.5.
                double horizontalPos = Math.Abs(maximum - position2)
                                       * (ActualWidth - m_OffsetBorderThick)
                                       / (2 * maximum)
                                       + m_OffsetBorderThick / 2;

                horizontalPos -= m_panRange.Width / 2;

                // Clamped so the rectangle stays inside the control. For example, input -100 gives
                // 142.5, and 142.5 + 105 would pass 200, so the value becomes 95.
                if (horizontalPos < 0)
                {
                    horizontalPos = 0;
                }
                else if (horizontalPos + m_panRange.Width > ActualWidth)
                {
                    horizontalPos = ActualWidth - m_panRange.Width;
                }

                // Applied as the right margin, with the top margin carried over.
                m_panRange.Margin = new Thickness(0, height, horizontalPos, 0);
            }
            else
            {
                m_panRange.Margin = new Thickness(0, height, 0, 0);
            }

            // Arrow colour and visibility are refreshed on every horizontal update, using the
            // limit flag set above.
            SetShowArrowsByColor();
        }

        private void UpdatePanPlotVertical(double position)
        {
            if (PannerViewModel == null)
            {
                return;
            }

            double fullRange = Math.Abs(MaxControlPosition);

            // This stop the control from crashing on intialization
            if (fullRange == 0)
            {
                return;
            }

            // When the depth output is not valid, the position becomes 0, which gives the minimum
            // height of one border offset.
            position = PannerViewModel.Depth.RealValueViewModel.OutputValid ==
                       PRIRORA.NetworkTypes.OutputValidity.Valid
                    ? Math.Abs(position) : MinControlPosition;

            // For example, ActualHeight 100, offset 5 and position 4 give 4 * 95 / 10 + 5 = 43,
            // and position 10 gives the full 100.
            m_panRange.Height = position * (ActualHeight - m_OffsetBorderThick) / fullRange
                              + m_OffsetBorderThick;

            // Keeps the right margin that the horizontal update last set.
            double width = m_panRange.Margin.Right;

            // Calculate the offset position of the display controller from
            // the pan position.
            double maximum = PannerViewModel.FrontRear.RealValueViewModel.Value.Maximum;

            // Skipped when the rectangle fills the height or the front/rear maximum is 0. The top
            // margin then returns to 0.
            if (m_panRange.Height != ActualHeight && maximum != 0)
            {
                // When the front/rear input is not valid, 0.5 is used as the raw input before
                // scaling.
                double verticalPos = PannerViewModel.FrontRear.RealValueViewModel.InputValid ==
                                     PRIRORA.NetworkTypes.InputValidity.Valid
                                        ? PannerViewModel.FrontRear.RealValueViewModel.Value.InputValue
                                        : 0.5;

                // Scales the input from the range 0 to maximum onto the inner height, giving the
                // top margin. For example, maximum 10, input 5, height 100 and offset 5 give 5 *
                // 95 / 10 = 47.5, and 47.5 + 43 stays within 100, so no clamp applies.
                verticalPos = verticalPos
                              * (ActualHeight - m_OffsetBorderThick)
                              / maximum;

                if (verticalPos < 0)
                {
                    verticalPos = 0;
                }
                else if (verticalPos + m_panRange.Height > ActualHeight)
                {
                    verticalPos = ActualHeight - m_panRange.Height;
                }

                m_panRange.Margin = new Thickness(0, verticalPos, width, 0);
            }
            else
            {
                m_panRange.Margin = new Thickness(0, 0, width, 0);
            }
        }

        /// <summary>
        /// Called when the dimensions of a rendered object change.
        /// </summary>
        /// <param name="sizeInfo">
        /// The size info.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (PannerViewModel == null)
            {
                return;
            }

            // The offset is refreshed first because both updates read it; both directions are then
            // recomputed for the new size.
            SetBorderThicknessOffset();
            UpdatePanPlot(PannerViewModel.Width.RealValueViewModel.Value.ControlPosition);
            UpdatePanPlotVertical(PannerViewModel.Depth.RealValueViewModel.Value.ControlPosition);
        }

        private void SetBorderThicknessOffset()
        {
            // For example, height 200 gives 10, and height 40 gives 2, which is raised to the
            // minimum of 3.
            m_OffsetBorderThick = (int)Math.Floor(0.05 * ActualHeight);
            if (m_OffsetBorderThick < 3)
            {
                m_OffsetBorderThick = 3;
            }
        }

        /// <summary>
        /// Runs once layout has applied a new size, when m_panRange.ActualWidth reflects the width
        /// set in UpdatePanPlot, so the visibility test sees the final width.
        /// </summary>
        private void m_panRange_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetShowArrowsByColor();
        }

        /// <summary>
        /// The set show arrows by color.
        /// </summary>
        private void SetShowArrowsByColor()
        {
            if (m_LimitReached)
            {
                m_rightArrow.Fill = s_redBrush;
                m_leftArrow.Fill = s_redBrush;
            }
            else
            {
                m_rightArrow.Fill = s_greenBrush;
                m_leftArrow.Fill = s_greenBrush;
            }

            // The arrows show only when ShowArrows is on and the rectangle is wider than two
            // arrows, for example wider than 40 with the default ArrowWidth of 20. Hidden, unlike
            // Collapsed, keeps their layout space.
            if (m_panRange.ActualWidth > 2 * ArrowWidth && ShowArrows)
            {
                m_rightArrow.Visibility = Visibility.Visible;
                m_leftArrow.Visibility = Visibility.Visible;
            }
            else
            {
                m_rightArrow.Visibility = Visibility.Hidden;
                m_leftArrow.Visibility = Visibility.Hidden;
            }
        }

        #endregion Methods
    }
}
