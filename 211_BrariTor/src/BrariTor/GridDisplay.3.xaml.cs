/*
 * Draws evenly spaced vertical lines, one per entry in GridFrequencies, with optional frequency
 * labels at the top and bottom of each line and GridScales labels stacked down both side edges.
 * The line pen comes from GridColor at 70% opacity, while all text is drawn in white.
 * GridVariableFrequency writes straight into the first Frequency object and repaints, so that
 * entry can follow a bound value. ShowGrid and ShowScale trigger a repaint on change through
 * AffectsRender.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using Pen = System.Windows.Media.Pen;

namespace BrariTor
{
    internal partial class GridDisplay : UserControl
    {
        /// <summary>
        /// Built only by UpdatePen; OnRender falls back to a half-width of 1 while it is null.
        /// </summary>
        private Pen _pen;

        /// <summary>
        /// Font size of every label, also reused as the height reserved for a label row at the top
        /// and bottom.
        /// </summary>
        private static readonly double s_textHeight = 10;

        public GridDisplay()
        {
            InitializeComponent();
            // Per-instance lists, since a list given as the registered default would be shared by
            // all GridDisplay instances.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register(
                nameof(GridColor),
                typeof(Brush),
                typeof(GridDisplay),
                new PropertyMetadata(
                    Brushes.Transparent,
                    OnGridColorPropertyChanged));

        /// <summary>
        /// The callback fires only when the value changes, so the 1000 default is not written into
        /// the first frequency until a different value is set.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register(
                nameof(GridVariableFrequency),
                typeof(double),
                typeof(GridDisplay),
                new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(
                nameof(GridFrequencies),
                typeof(List<Frequency>),
                typeof(GridDisplay));

        public static readonly DependencyProperty GridScalesProperty =
         DependencyProperty.Register(
             nameof(GridScales),
             typeof(List<Scale>),
             typeof(GridDisplay));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(
                nameof(ShowGrid),
                typeof(bool),
                typeof(GridDisplay),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register(
                nameof(ShowScale),
                typeof(bool),
                typeof(GridDisplay),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((GridDisplay)source).UpdatePen((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridDisplay)source;
            // An empty list is left alone. The Frequency object is changed in place, which no
            // property system notification reports, so InvalidateVisual is called to repaint.
            if (grid.GridFrequencies.Count >= 1)
            {
                grid.GridFrequencies[0].Value = (double)e.NewValue;
                grid.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        public List<Scale> GridScales
        {
            get { return (List<Scale>)GetValue(GridScalesProperty); }
        }

        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        private void UpdatePen(Brush brush)
        {
            // Opacity is set on a copy because the incoming brush may be frozen, where setting a
            // property throws, or shared with other elements that would also fade.
            var backBrush = brush.Clone();
            backBrush.Opacity = 0.7;
            _pen = new Pen(backBrush, 1);
            _pen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                FormattedText text;

                // The full width is split into Count + 1 gaps: width 400 with three frequencies
                // gives step 100 and lines at 100, 200 and 300. With an empty list no line is
                // drawn.
                var step = ActualWidth / (GridFrequencies.Count + 1);
                var guidelines = new GuidelineSet();
                var halfPenWidth = _pen == null ? 1 : _pen.Thickness / 2;

                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    // Guidelines offset by half the pen width snap each 1-pixel line onto whole
                    // device pixels, so it is not blurred across two.
                    guidelines.GuidelinesX.Add(step * i + halfPenWidth);
                }

                drawingContext.PushGuidelineSet(guidelines);

                int xstep = 1;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                foreach (Frequency freq in GridFrequencies)
                {
                    drawingContext.DrawLine(_pen, new Point(step * xstep, 0), new Point(step * xstep, ActualHeight));
                    if (ShowScale)
                    {
                        if (freq.Value < 1000)
                        {
                            // Under 1000 the value is rounded to a whole number; from 1000 up it
                            // is shown in thousands with a literal k, e.g. 12000 becomes "12k".
                            text = new FormattedText(freq.Value.ToString("0"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
                        }
                        else
                        {
                            text = new FormattedText((freq.Value / 1000).ToString("0k"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);

                        }
                        
                        // Right-aligned labels end 4 pixels left of their line; the lower copy
                        // starts one text height above the bottom edge.
                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point(step * xstep - 4, 0));
                        drawingContext.DrawText(text, new Point(step * xstep - 4, ActualHeight - s_textHeight));
                    }
                    xstep++;
                }

                // Pops the guideline set so that it does not apply to the scale labels drawn next.
                drawingContext.Pop();

                if (ShowScale)
                {
                    // Half a label height of margin at top and bottom, so the first label is
                    // placed at y 5.
                    double ypos = s_textHeight / 2;
                    double yoffset = ypos;

                    // calculates space between differend scales later.
                    // Crashed if one scale exists due to div by 0
                    if (GridScales.Count > 1)
                        step = (ActualHeight - s_textHeight - 2 * ypos) / (GridScales.Count - 1);
                    else
                        step = ActualHeight - s_textHeight -2 * ypos;

                    // Labels step down from y 5; e.g. height 220 with five scales gives step (220
                    // - 10 - 10) / 4 = 50 and rows at 5, 55, 105, 155 and 205, the last ending
                    // near 215. Each is drawn right-aligned 2 pixels from the right edge and
                    // left-aligned 2 pixels from the left.
                    foreach (Scale scale in GridScales)
                    {
                        text = new FormattedText(scale.Value, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"),s_textHeight, Brushes.White, pixelsPerDip);
                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, yoffset));
                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, yoffset));
                        yoffset += step;
                    }
                }
            }
        }
    }
}
