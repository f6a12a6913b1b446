/*
 * Draws the grid for the square display: one vertical line per frequency, spread evenly across the
 * full width and snapped to device pixels. With ShowScale on, frequency labels are added at the
 * top and bottom of each line, and scale labels are stacked down both side edges. A GridColor
 * change builds a 70% opacity pen from a copy of the brush and redraws. ShowGrid and ShowScale
 * redraw through their AffectsRender flag. GridVariableFrequency writes its value into the first
 * frequency entry. The constructor gives each control its own frequency and scale lists.
 */
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{

    #region griddisplayusercontrol code-behind

    /// <summary>
    /// Grid for Square display
    /// </summary>
    internal partial class XmlFileTreeMemoryResolver
    {
        /// <summary>
        /// The label font size is also used as the text height when placing bottom labels and
        /// spacing the scale labels.
        /// </summary>
        private static readonly double s_textHeight = 10;
        /// <summary>
        /// Pen for the draw
        /// </summary>
        private Pen gridPen;

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public XmlFileTreeMemoryResolver()
        {
            InitializeComponent();
            // Each control gets its own lists rather than one shared list from the property
            // metadata.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// OnGridColorPropertyChanged
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast with a null check means the callback does nothing for any other source
            // type.
            var display = source as XmlFileTreeMemoryResolver;
            if (display != null)
            {
                display.CreateGridPen((Brush)e.NewValue);
                // A redraw is requested here because GridColor's metadata has no AffectsRender
                // flag.
                display.InvalidateVisual();
            }
        }

        #endregion Private Methods

        #region Public Dependency properties
        /// <summary>
        /// DependencyProperty GridColor
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register("GridColor", typeof(Brush), typeof(XmlFileTreeMemoryResolver),
            new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// DependencyProperty GridVariableFrequency
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(XmlFileTreeMemoryResolver),
                new PropertyMetadata(1000.0D, OnGridVariableFrequencysPropertyChanged));

        /// <summary>
        /// DP for Grid frequencies
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(XmlFileTreeMemoryResolver));

        /// <summary>
        /// DP for Grid scales
        /// </summary>
        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register("GridScales", typeof(List<Scale>), typeof(XmlFileTreeMemoryResolver));

        /// <summary>
        /// ShowGrid
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register("ShowGrid", typeof(bool),
            typeof(XmlFileTreeMemoryResolver), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ShowScale
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register("ShowScale", typeof(bool),
            typeof(XmlFileTreeMemoryResolver), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion Public Dependency properties

        #region Public preoperties
        /// <summary>
        /// Get and Set the grid Color
        /// </summary>
        public Brush GridColor
        {
            get
            {
                return (Brush)GetValue(GridColorProperty);
            }

            set
            {
                SetValue(GridColorProperty, value);
            }
        }

        /// <summary>
        /// Modify the grid marks
        /// </summary>
        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var xmlFileTreeMemoryResolver = source as XmlFileTreeMemoryResolver;
            // The value is applied only if the list already has an entry. The callback fires only
            // on a change, so a value set while the list is empty is not carried over to entries
            // added later.
            if (xmlFileTreeMemoryResolver != null && xmlFileTreeMemoryResolver.GridFrequencies.Count >= 1)
            {
                // This changes the existing Frequency object in place, and the property system
                // cannot see that, so the redraw on the next line is needed.
                xmlFileTreeMemoryResolver.GridFrequencies[0].Value = (double)e.NewValue;
                xmlFileTreeMemoryResolver.InvalidateVisual();
            }
        }

        /// <summary>
        /// Modify the first grid mark to reflects this frequency
        /// </summary>
        public double GridVariableFrequency
        {
            get
            {
                return (double)this.GetValue(GridVariableFrequencysProperty);
            }
            set
            {
                SetValue(GridVariableFrequencysProperty, (double)value);
            }
        }

        /// <summary>
        /// Get/Set the List of Frequencies
        /// </summary>
        public List<Frequency> GridFrequencies
        {
            get
            {
                return (List<Frequency>)GetValue(GridFrequenciesProperty);
            }
            set
            {
                // Assigning a new list does not copy GridVariableFrequency into its first entry.
                this.SetValue(GridFrequenciesProperty, value);
            }
        }

        /// <summary>
        /// Get the List of Scales
        /// </summary>
        public List<Scale> GridScales
        {
            get
            {
                // The property is read-only, so scales are added to the list created in the
                // constructor.
                return (List<Scale>)GetValue(GridScalesProperty);
            }
        }

        /// <summary>
        /// ShowGrid
        /// </summary>
        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// ShowScale
        /// </summary>
        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }
        #endregion Public preoperties

        #region Methods

        /// <summary>
        ///  Creates a pen for the draw
        /// </summary>
        private void CreateGridPen(Brush brush)
        {
            // The brush is cloned so the caller's brush stays unchanged, and the clone is
            // modifiable even when the source is frozen, which lets its Opacity be set.
            Brush copy = brush.Clone();
            copy.Opacity = 0.7;
            gridPen = new Pen(copy, 1);
            // The pen is frozen so it cannot change after it is handed to the drawing context.
            gridPen.Freeze();

        }
        #endregion Methods

        #region  Overriden Method OnRender

        /// <summary>
        /// Render method
        /// </summary>
        /// <param name="drawingContext"> DrawingContext drawingContext</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ShowGrid)
            {
                FormattedText formattedText;
                // With n frequencies, the width is split into n + 1 gaps. For example, 4
                // frequencies across width 500 gives lines at x = 100, 200, 300 and 400. An empty
                // list draws no lines.
                double offset = ActualWidth / (GridFrequencies.Count + 1);

                // Snap the vertical lines to the pixel grid
                var guidelineSetX = new GuidelineSet();
                // A guideline offset by half the pen thickness keeps a 1-unit line on whole device
                // pixels instead of blurring across two. Before any pen exists, 0.5 is used.
                double hlineoffset = (gridPen == null) ? 0.5 : gridPen.Thickness / 2;
                for (int j = 1; j < GridFrequencies.Count + 1; j++)
                {
                    // Each guideline matches the x of a vertical line drawn below, shifted by half
                    // the pen thickness.
                    guidelineSetX.GuidelinesX.Add(offset * j + hlineoffset);
                }
                // The guideline set applies to everything drawn until the Pop below, which
                // includes the frequency labels but not the scale labels.
                drawingContext.PushGuidelineSet(guidelineSetX);
                
                // DRAW Vertical Lines
                int i = 1;
                foreach (Frequency frequency in GridFrequencies)
                {
                    drawingContext.DrawLine(gridPen, new Point(offset * i, 0), new Point(offset * i, ActualHeight));
                    if (ShowScale)
                    {

                        // Values below 1000 are rounded to whole numbers, and larger ones are
                        // divided by 1000 with "0k", so 16000 becomes "16k". Labels are always
                        // white, not GridColor.
                        if (frequency.Value < 1000)
                        {
                            formattedText = new FormattedText(frequency.Value.ToString("0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        else
                        {
                            formattedText = new FormattedText((frequency.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        formattedText.TextAlignment = TextAlignment.Right;
                        // Right-aligned text ends at its point, so each label finishes 4 units
                        // left of its line, with one at the top edge and one a text height above
                        // the bottom.
                        drawingContext.DrawText(formattedText, new Point(offset * i - 4, 0));
                        drawingContext.DrawText(formattedText, new Point(offset * i - 4, ActualHeight - s_textHeight));

                    }
                    i++;
                }
                // This Pop closes the guideline set pushed before the vertical lines.
                drawingContext.Pop();

                if (ShowScale)
                {
                    // DRAW scale labels on both sides
                    double scaleH2 = s_textHeight / 2;
                    // sh is the top of the current scale label, and it starts half a text height
                    // down from the top edge.
                    double sh = scaleH2;
                    
                    // The spacing leaves half a text height above the first label and a text
                    // height plus half below the last top. For example, height 220 with 5 scales
                    // gives 200 / 4 = 50, so label tops are at 5, 55, 105, 155 and 205.
                    if (GridScales.Count > 1)
                    {
                        offset = (ActualHeight - s_textHeight - 2 * scaleH2) / (GridScales.Count - 1);
                    }
                    else
                    {
                        // With a single scale only one label is drawn, so this spacing is never
                        // used. An empty list draws no labels.
                        offset = ActualHeight - s_textHeight - 2 * scaleH2;
                    }

                    foreach (Scale scale in GridScales)
                    {
                        formattedText = new FormattedText(scale.Value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White);
                        
                        formattedText.TextAlignment = TextAlignment.Right;
                        // Each scale label is drawn twice: right-aligned to end 2 units from the
                        // right edge, then left-aligned to start 2 units from the left edge.
                        drawingContext.DrawText(formattedText, new Point(ActualWidth - 2, sh));

                        formattedText.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(formattedText, new Point(2, sh));
                        
                        // sh moves down by the spacing worked out above for the next label.
                        sh += offset;
                    }
                }
            }
        }
        #endregion  Overriden Method
    }
    #endregion
}
