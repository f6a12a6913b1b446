/*
 * Draws a grid in the control's own OnRender: a horizontal center line, one vertical line per
 * entry in GridFrequencies, and, when ShowScale is set, frequency labels above and below each line
 * plus ten numeric labels mirrored around the center on both sides. Every part is inset from the
 * edges by half of EQThumbSize. GridColor drives both the frozen pens, through its change
 * callback, and the label brush. OnRender reads all the properties afresh each time it runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;


namespace BrariTor
{
    partial class EqGridDisplay : UserControl
    {
        /// <summary>
        /// Stroke for every line OnRender draws; it is rebuilt only by UpdatePens when GridColor
        /// changes.
        /// </summary>
        private Pen _pen;
        private Pen _borderPen;

        public EqGridDisplay()
        {
            InitializeComponent();
            // Gives each instance its own list, since a list object set as the registered default
            // would be shared by every EqGridDisplay. GridFrequencies has no setter, so callers
            // fill this list rather than replace it.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        /// <summary>
        /// Changing it rebuilds the pens through OnGridColorPropertyChanged; that callback fires
        /// only on a change, not for the Transparent default.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register(
                nameof(GridColor),
                typeof(Brush),
                typeof(EqGridDisplay),
                new PropertyMetadata(
                    Brushes.Transparent,
                    OnGridColorPropertyChanged));

        /// <summary>
        /// Size in pixels that insets the grid: half of it is trimmed from each edge and from the
        /// ends of every line.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register(
                nameof(EQThumbSize),
                typeof(int),
                typeof(EqGridDisplay),
                new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(
                nameof(GridFrequencies),
                typeof(List<Frequency>),
                typeof(EqGridDisplay));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(
                nameof(ShowGrid),
                typeof(bool),
                typeof(EqGridDisplay),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register(
                nameof(ShowScale),
                typeof(bool),
                typeof(EqGridDisplay),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private void UpdatePens(Brush brush)
        {
            _pen = new Pen(brush, 1);
            // Frozen, so the pen cannot be modified and WPF need not track changes to it while it
            // is reused by each draw call.
            _pen.Freeze();
            _borderPen = new Pen(brush, 1);
            _borderPen.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((EqGridDisplay)source).UpdatePens((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }
        
        public int EQThumbSize
        {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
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

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (ShowGrid)
            {
                // The width less one thumb is split into 11 equal gaps, whatever the number of
                // frequencies; e.g. width 242 and thumb 22 give a step of 20.
                double step = (ActualWidth - EQThumbSize) / 11;
                double x;
                // Integer division before the conversion: a thumb of 22 gives 11, and an odd 23
                // also gives 11.
                double halfThumb = (EQThumbSize / 2);
                double halfHeight = ActualHeight / 2;
                
                FormattedText text;
                int i = 1;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                dc.DrawLine(_pen, new Point(halfThumb, (ActualHeight / 2)),  new Point(ActualWidth - halfThumb, (ActualHeight / 2)));
                
                foreach (Frequency freq in GridFrequencies)
                {
                    // Lines start one step in from the left inset, so with the numbers above the
                    // first lands at 20 + 11 = 31 and the tenth at 211.
                    x = step * i;
                    i++;
                    dc.DrawLine(_pen, new Point(x + halfThumb, halfThumb), new Point(x + halfThumb, ActualHeight - halfThumb));
                    if (ShowScale)
                    {
                        // Values under 1000 print as they are; larger ones are divided by 1000,
                        // rounded to a whole number and followed by a literal " K", e.g. 16000
                        // becomes "16 K".
                        if (freq.Value < 1000)
                        {
                            text = new FormattedText(freq.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        }
                        else
                        {
                            text = new FormattedText((freq.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        }

                        // With right alignment and no width limit, each label ends at the line's x
                        // and sits to its left. The top copy is raised by 10, the font size, above
                        // the line's upper end, and the bottom copy starts at its lower end.
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(x + halfThumb, halfThumb - 10));
                        dc.DrawText(text, new Point(x + halfThumb, ActualHeight - halfThumb));
                    }
                }

                if (ShowScale)
                {
                    // Spacing per unit, chosen so the outermost label, 20, sits half of
                    // (ActualHeight - halfThumb) from the center; e.g. height 200 and halfThumb 11
                    // give 4.725 per unit and a top label at y 5.5.
                    x = (ActualHeight - halfThumb) / 40;
                    for (int i2 = 2; i2 <= 20; i2 += 2)
                    {
                        text = new FormattedText(i2.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        text.TextAlignment = TextAlignment.Right;
                        // Each value is drawn four times: above and below the center on the left,
                        // right-aligned to end at halfThumb, and the same pair on the right,
                        // left-aligned from ActualWidth - halfThumb. The lower copies subtract
                        // text.Height so that their bottom edge, not their top, lands on the mark.
                        dc.DrawText(text, new Point(halfThumb, halfHeight - i2 * x));
                        dc.DrawText(text, new Point(halfThumb, (halfHeight + (i2 * x)) - text.Height));
                        text.TextAlignment = TextAlignment.Left;
                        dc.DrawText(text, new Point(ActualWidth - halfThumb, halfHeight - i2 * x));
                        dc.DrawText(text, new Point(ActualWidth - halfThumb, (halfHeight + (i2 * x)) - text.Height));
                    }
                }
            }
        }
    }
}
