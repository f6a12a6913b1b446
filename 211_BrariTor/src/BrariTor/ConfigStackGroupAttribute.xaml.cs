/*
 * Draws a grid of evenly spaced vertical frequency lines, with optional frequency labels along the
 * top and bottom edges and value labels down both sides. The constructor gives each instance its
 * own empty frequency and scale lists, and OnRender reads both on every pass. GridColor feeds
 * UpdatePen, which builds the one pen used for every line. GridVariableFrequency writes straight
 * into the first frequency entry. ShowGrid and ShowScale re-render through AffectsRender, while
 * pen and frequency changes call InvalidateVisual themselves.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    internal partial class GridDisplay
    {

        /// <summary>
        /// Frozen pen built from GridColor at 70% opacity; stays null until GridColor is first
        /// changed, because the default value does not raise the change callback.
        /// </summary>
        private Pen _line;
        /// <summary>
        /// Font size of every label, also used as the label row height when placing the bottom
        /// frequency labels and spacing the value scale.
        /// </summary>
        private const double TextHeight = 10;


        public GridDisplay()
        {
            InitializeComponent();
            // The two list properties are registered without a default, so their value would be
            // null; assigning them here keeps OnRender from dereferencing null and gives each
            // instance its own list instead of a shared one.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        #region GridColorProperty

        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof (Brush), typeof (GridDisplay),
                new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        public Brush GridColor
        {
            get { return (Brush) GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        #endregion

        #region GridFrequencyProperty

        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register("GridVariableFrequency",
                typeof (double), typeof (GridDisplay),
                new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        /// <summary>
        /// Copies the new value into the first entry of GridFrequencies only, then redraws; with an
        /// empty list the value is kept on the property but nothing changes on screen.
        /// </summary>
        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (GridDisplay) source;
            if (target.GridFrequencies.Count >= 1)
            {
                target.GridFrequencies[0].Value = (double) e.NewValue;
                target.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get { return (double) GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        #endregion

        #region GridFrequenciesProperty

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof (List<Frequency>), typeof (GridDisplay));

        /// <summary>
        /// The list is read on each render; adding or removing entries raises no change, so a
        /// redraw has to be requested separately.
        /// </summary>
        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>) GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        #endregion

        #region GridScalesProperty

        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register("GridScales", typeof (List<Scale>), typeof (GridDisplay));

        /// <summary>
        /// Read-only wrapper; callers fill the list created in the constructor in place.
        /// </summary>
        public List<Scale> GridScales
        {
            get { return (List<Scale>) GetValue(GridScalesProperty); }
        }

        #endregion

        #region ShowGridProperty

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof (bool), typeof (GridDisplay),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public bool ShowGrid
        {
            get { return (bool) GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        #endregion

        #region ShowScaleProperty

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof (bool), typeof (GridDisplay),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public bool ShowScale
        {
            get { return (bool) GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        #endregion

        #region OnGridColorPropertyChanged

        /// <summary>
        /// Clone gives a modifiable copy, since the incoming brush may be frozen (the default
        /// Brushes.Transparent is) and setting Opacity on a frozen brush throws. Freezing the pen
        /// lets WPF render it without change tracking.
        /// </summary>
        private void UpdatePen(Brush resourceKey)
        {
            var brush = resourceKey.Clone();
            brush.Opacity = 0.7;
            _line = new Pen(brush, 1);
            _line.Freeze();
            InvalidateVisual();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((GridDisplay) source).UpdatePen((Brush) e.NewValue);
        }

        #endregion

        /// <summary>
        ///     Draws all lines, shapes etc.
        /// </summary>
        /// <param name="drawingContext">Used to draw lines in this UserControl.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                // prepare scaling
                var gridWidth = ActualWidth/(GridFrequencies.Count + 1);

                // create Text elements
                FormattedText text;

                // draw frequency scale
                var guidelines = new GuidelineSet();
                // Guidelines are offset by half the pen thickness so the 1-pixel line snaps to a
                // whole device pixel; with no pen yet, 1 is used.
                var penOffset = _line == null ? 1 : _line.Thickness/2;
                // The width is split into Count + 1 equal columns with a guideline at each inner
                // boundary: 3 frequencies on a 400-wide control give lines at 100, 200 and 300.
                for (var i = 1; i < GridFrequencies.Count + 1; i++)
                    guidelines.GuidelinesX.Add(gridWidth*i + penOffset);
                drawingContext.PushGuidelineSet(guidelines);
                int i1 = 1;
                // i1 is the 1-based column index, so entry k of the list is drawn at the k-th
                // inner boundary in list order, whatever its value.
                foreach (var t in GridFrequencies)
                {
                    drawingContext.DrawLine(_line, new Point(gridWidth*i1, 0), new Point(gridWidth*i1, ActualHeight));
                    if (ShowScale)
                    {
                        // Values below 1000 print as whole numbers; larger ones are divided by
                        // 1000 and printed rounded with a literal k, so 12000 shows as 12k.
                        if (t.Value < 1000)
                            text = new FormattedText(t.Value.ToString("0"),
                                System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), TextHeight, Brushes.White);
                        else
                            text = new FormattedText((t.Value/1000).ToString("0k"),
                                System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), TextHeight, Brushes.White);
                        text.TextAlignment = TextAlignment.Right;
                        // With right alignment the point is the text's right edge, so each label
                        // ends 4 pixels left of its line; it is drawn once at the top and once
                        // with its top at ActualHeight - TextHeight.
                        drawingContext.DrawText(text, new Point(gridWidth*i1 - 4, 0));
                        drawingContext.DrawText(text, new Point(gridWidth*i1 - 4, ActualHeight - TextHeight));
                    }
                    i1++;
                }
                // Removes the guideline set so the value labels below are not snapped.
                drawingContext.Pop();

                // draw value scale
                if (ShowScale)
                {
                    var textOffset = TextHeight/2;
                    var scaleOffset = textOffset;
                    // gridWidth is reused as the vertical step between value labels: the height
                    // less one label row and a half row at each end, divided into Count - 1 gaps.
                    // With height 220 and 5 scales the step is 200 / 4 = 50 and labels sit at 5,
                    // 55, 105, 155 and 205. With one scale the step is unused; with none nothing
                    // is drawn.
                    if (GridScales.Count > 1)
                        gridWidth = (ActualHeight - TextHeight - 2*textOffset)/(GridScales.Count - 1);
                    else
                        gridWidth = ActualHeight - TextHeight - 2*textOffset;
                    foreach (var t in GridScales)
                    {
                        text = new FormattedText(t.Value, System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"), TextHeight, Brushes.White);
                        text.TextAlignment = TextAlignment.Right;
                        // Each value label is drawn twice, right-aligned ending 2 pixels from the
                        // right edge and left-aligned starting 2 pixels from the left edge.
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, scaleOffset));
                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, scaleOffset));
                        scaleOffset += gridWidth;
                    }
                }
            }
        }
    }
}
