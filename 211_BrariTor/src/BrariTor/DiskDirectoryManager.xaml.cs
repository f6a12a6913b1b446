/*
 * Draws a background grid of evenly spaced vertical lines, one per entry in GridFrequencies, with
 * optional frequency labels at the top and bottom and optional text labels from GridScales stacked
 * down both side edges. Setting GridColor runs SortStore, which builds the single semi-transparent
 * frozen pen that OnRender strokes the lines with; the labels are drawn white. Whenever
 * GridVariableFrequency changes, its value is written into the first frequency entry and the
 * control is redrawn. Both lists are created empty in the constructor and are read on every
 * render, so edits to their contents appear at the next render.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrariTor
{
    /// <summary>
    /// Логика взаимодействия для DiskDirectoryManager.xaml
    /// </summary>
    internal partial class DiskDirectoryManager : UserControl
    {
        public DiskDirectoryManager()
        {
            InitializeComponent();

            // Neither list property has a default, so these per-instance lists keep the Count and
            // foreach calls in OnRender from hitting null and stop controls sharing one list;
            // GridScales can only be filled through its getter.
            this.SetValue(GridFrequenciesProperty, new List<PRIRORA.DisplayUtils.Frequency>());
            this.SetValue(GridScalesProperty, new List<PRIRORA.DisplayUtils.Scale>());
        }

        /// <summary>
        /// Used both as the label font size and as the vertical space reserved for a row of labels
        /// at the top and bottom.
        /// </summary>
        private static readonly double s_textHeight = 10.0;
        /// <summary>
        /// Color property
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor",
            typeof(Brush),
            typeof(DiskDirectoryManager),
            new PropertyMetadata((Brushes.Transparent), OnGridColorPropertyChanged)
        );
        /// <summary>
        /// Variable frequency property
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register(
            "GridVariableFrequency",
            typeof(double),
            typeof(DiskDirectoryManager),
            new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged)
        );

        /// <summary>
        /// Frequencies default values property
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(
            "GridFrequencies",
            typeof(List<PRIRORA.DisplayUtils.Frequency>),
            typeof(DiskDirectoryManager)
        );

        /// <summary>
        /// Scales proverty
        /// </summary>
        public static readonly DependencyProperty GridScalesProperty = DependencyProperty.Register(
            "GridScales",
            typeof(List<PRIRORA.DisplayUtils.Scale>),
            typeof(DiskDirectoryManager)
        );
        /// <summary>
        /// ShowGrid and ShowScale carry AffectsRender, so changing either one schedules a new
        /// OnRender; they also bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            "ShowGrid",
            typeof(bool),
            typeof(DiskDirectoryManager),
             new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
        );
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
            "ShowScale",
            typeof(bool),
            typeof(DiskDirectoryManager),
             new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
        );

        /// <summary>
        /// OnGridColorPropertyChanged
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((DiskDirectoryManager)source).SortStore((Brush)e.NewValue);
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// OnGridVariableFrequencysPropertyChanged
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Only the first frequency entry follows this property; with an empty list the new
            // value is dropped and no redraw happens. The callback does not run for the 1000
            // default, so entry 0 keeps its own value until the property first changes.
            var c = (DiskDirectoryManager)source;
            if (c.GridFrequencies.Count >= 1)
            {
                c.GridFrequencies[0].Value = (double)e.NewValue;
                // The list item is edited in place, which the property system cannot see, so the
                // redraw is requested explicitly.
                c.InvalidateVisual();
            }
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public List<PRIRORA.DisplayUtils.Frequency> GridFrequencies
        {
            get { return (List<PRIRORA.DisplayUtils.Frequency>)GetValue(GridFrequenciesProperty); }
            // Assigning a new list does not trigger a redraw, because this property is registered
            // without AffectsRender.
            set { SetValue(GridFrequenciesProperty, value); }
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public List<PRIRORA.DisplayUtils.Scale> GridScales
        {
            get { return (List<PRIRORA.DisplayUtils.Scale>)GetValue(GridScalesProperty); }
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }
        /// <summary>
        /// Property wrapper
        /// </summary>
        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        /// <summary>
        /// Pen for all grid lines; it is null until GridColor first changes, and OnRender then
        /// assumes a thickness of 1 when placing guidelines.
        /// </summary>
        private Pen captionID;
        /// <param name="captionID"></param>
        private void SortStore(Brush captionID)
        {
            // Cloning gives an unfrozen copy, so the opacity can be set even when the brush passed
            // in is frozen, as the Brushes members are, and the caller's brush keeps its own
            // opacity; a null GridColor makes this call throw.
            Brush gridBrushes = captionID.Clone();
            gridBrushes.Opacity = 0.7;

            this.captionID = new Pen(gridBrushes, 1);
            // Freezing makes the pen unmodifiable; a later color replaces it with a new pen.
            this.captionID.Freeze();
        }

        /// <summary>
        /// OnRender
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {

                #region Init vars
                FormattedText tx;
                //counter for drawing frequency`s
                int counter;
                // Divides the width into Count + 1 equal gaps so the lines fall strictly inside
                // the edges: ActualWidth 400 with 3 frequencies gives a step of 100 and lines at
                // 100, 200 and 300, while an empty list gives no lines.
                double drawStepX = ActualWidth / (GridFrequencies.Count + 1);
                #endregion
                var guideLines = new GuidelineSet();
                double drawOffset = captionID == null ? 1 : captionID.Thickness / 2;

                for (counter = 1; counter < GridFrequencies.Count + 1; counter++)
                {
                    // One guideline per line, offset by half the pen thickness, so each 1-pixel
                    // line snaps to whole device pixels instead of spreading across two; with a
                    // 1-pixel pen and step 100 the guidelines are at 100.5, 200.5 and 300.5.
                    guideLines.GuidelinesX.Add(drawStepX * counter + drawOffset);
                }
                drawingContext.PushGuidelineSet(guideLines);
                // Reset because the guideline loop left counter at Count + 1.
                counter = 1;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                foreach (var freq in GridFrequencies)
                {
                    #region draw frequencies
                    drawingContext.DrawLine(captionID, new Point(drawStepX * counter, 0), new Point(drawStepX * counter, ActualHeight));
                    if (ShowScale)
                    {
                        // Values under 1000 are rounded to whole numbers; larger ones are divided
                        // by 1000 and rounded with a k suffix, so 16000 shows as 16k and 2400 as
                        // 2k. The labels are white whatever GridColor is.
                        if (freq.Value < 1000)
                            tx = new FormattedText(freq.Value.ToString("0"), CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
                        else
                            tx = new FormattedText((freq.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
                        // Right alignment makes the origin the label's right edge, so each label
                        // ends 4 pixels left of its line, once at the top edge and once
                        // s_textHeight above the bottom.
                        tx.TextAlignment = TextAlignment.Right;

                        drawingContext.DrawText(tx, new Point(drawStepX * counter - 4, 0));

                        drawingContext.DrawText(tx, new Point(drawStepX * counter - 4, ActualHeight - s_textHeight));
                    }
                    #endregion
                    counter++;
                }
                // Ends the guideline snapping before the scale labels, which are placed without
                // it.
                drawingContext.Pop();
                #region draw scale division
                if (ShowScale)
                {
                    double offsetY = s_textHeight / 2;
                    // drawStepX is reused as the vertical gap between scale labels: the height
                    // less one text row and two half-row margins, split into Count - 1 gaps. With
                    // ActualHeight 220 and 5 scales the gap is 200 / 4 = 50, and the labels sit at
                    // y 5, 55, 105, 155 and 205, the last ending at 215, half a row above the
                    // bottom. A single scale uses the whole span, but only its label at y 5 is
                    // drawn.
                    double drawScaleY = offsetY;

                    //отрисовка шага масштаба
                    if (GridScales.Count > 1)
                        drawStepX = (ActualHeight - s_textHeight - 2 * offsetY) / (GridScales.Count - 1);
                    else
                        drawStepX = ActualHeight - s_textHeight - 2 * offsetY;
                    foreach (var scl in GridScales)
                    {

                        // Scale values are already text and are drawn as given, in white.
                        tx = new FormattedText(scl.Value, CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
                        // Right-aligned at ActualWidth - 2, the right copy ends 2 pixels from the
                        // right edge; after the switch to left alignment, the left copy starts 2
                        // pixels from the left edge.
                        tx.TextAlignment = TextAlignment.Right;

                        //отрисовка масштаба в правой части
                        drawingContext.DrawText(tx, new Point(ActualWidth - 2, drawScaleY));

                        tx.TextAlignment = TextAlignment.Left;
                        //отрисовка масштаба в левой части
                        drawingContext.DrawText(tx, new Point(2, drawScaleY));
                        // Moves down one gap per label, so the first label stays at offsetY.
                        drawScaleY += drawStepX;
                    }
                }
                #endregion
            }
        }
    }
}
