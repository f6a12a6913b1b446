/*
 * Draws a grid over the control: a horizontal centre line, one vertical line per entry in
 * GridFrequencies and, when ShowScale is on, frequency labels above and below each vertical line
 * plus even numbers from 2 to 20 on both sides of the centre line. Setting GridColor builds the
 * frozen pens the lines use and also colours the label text. The lines keep a margin of half of
 * EQThumbSize from each edge. The list and the flags are read afresh on every OnRender pass.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
namespace BrariTor
{
    /// <summary>
    /// Interaction logic for EQGridDisplay.xaml
    /// </summary>
    internal partial class TeltanexLayoutSymbolSite : UserControl
    {
        public TeltanexLayoutSymbolSite()
        {
            InitializeComponent();
            // Each instance gets its own list because the property is registered without a
            // default. Callers fill this list in place, and adding items does not by itself cause
            // a redraw.
            this.SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        /// <summary>
        /// The callback runs only when the value changes, so the pens stay null until GridColor is
        /// set to something other than the transparent default.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
           DependencyProperty.Register(nameof(GridColor), typeof(Brush), typeof(TeltanexLayoutSymbolSite),
         new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        public static readonly DependencyProperty EQThumbSizeProperty =
         DependencyProperty.Register(nameof(EQThumbSize), typeof(int), typeof(TeltanexLayoutSymbolSite),
        new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
        DependencyProperty.Register(nameof(GridFrequencies), typeof(List<Frequency>), typeof(TeltanexLayoutSymbolSite));

        /// <summary>
        /// Neither this property nor ShowScale sets AffectsRender, so toggling either one shows at
        /// the next render pass that something else causes.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
         DependencyProperty.Register(nameof(ShowGrid), typeof(bool), typeof(TeltanexLayoutSymbolSite),
             new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty =
        DependencyProperty.Register(nameof(ShowScale), typeof(bool), typeof(TeltanexLayoutSymbolSite),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        Pen gridLinePen;
        Pen parentLinePen;
        /// <summary>
        /// Builds both 1-unit pens from the brush and freezes them, which makes them read-only and
        /// cheap to reuse in every render. A GridColor change does not invalidate the visual, so
        /// the new pens appear at the next render.
        /// </summary>
        private void DisconnectBitmap(Brush brush)
        {
            gridLinePen = new Pen(brush, 1);
            gridLinePen.Freeze();
            parentLinePen = new Pen(brush, 1);
            parentLinePen.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TeltanexLayoutSymbolSite grid = (TeltanexLayoutSymbolSite)source;
            grid.DisconnectBitmap((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get
            {
                return (Brush)GetValue(GridColorProperty);
            }
            set { SetValue(GridColorProperty, value); }
        }
        public int EQThumbSize
        {
            get
            {
                return (int)GetValue(EQThumbSizeProperty);
            }
            set { SetValue(EQThumbSizeProperty, value); }
        }
        public List<Frequency> GridFrequencies { get { return (List<Frequency>)GetValue(GridFrequenciesProperty); } }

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
                // The free width is always split into 11 steps, whatever the list length. With a
                // width of 264 and a thumb size of 22, delta is 22 and startCoord is 11, so the
                // k-th vertical line sits at x = 11 + 22k: 33 for the first and 231 for the tenth.
                double delta = (ActualWidth - EQThumbSize) / 11;
                double vertLine;
                // This is integer division, so an odd thumb size such as 23 gives 11.
                double startCoord = EQThumbSize / 2;
                double yAxis = ActualHeight / 2;
                FormattedText text;
                int i = 1;
                double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                dc.DrawLine(gridLinePen, new Point(startCoord, ActualHeight / 2), new Point(ActualWidth - startCoord, ActualHeight / 2));

                foreach (Frequency frequency in GridFrequencies)
                {
                    vertLine = delta * i;
                    i++;
                    // draw vertical line
                    dc.DrawLine(gridLinePen, new Point(vertLine + startCoord, startCoord), new Point(vertLine + startCoord, ActualHeight - startCoord));
                    if (ShowScale)
                    {
                        // Values under 1000 print as they are. Larger values are divided by 1000
                        // and rounded to whole units, so 16000 becomes "16 K".
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(frequency.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                        new Typeface("Arial"), 10, GridColor, dpi);
                        }
                        else
                        {
                            text = new FormattedText((frequency.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                        new Typeface("Arial"), 10, GridColor, dpi);
                        }

                        // With right alignment and no maximum width, the text's right edge falls
                        // at the given x, so each label ends at its line. The top copy sits 10
                        // units above the line's start and the bottom copy just below its end.
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(vertLine + startCoord, startCoord - 10));
                        dc.DrawText(text, new Point(vertLine + startCoord, ActualHeight - startCoord));
                    }

                }
                if (ShowScale)
                {
                    // vertLine is reused here as the vertical step. With a height of 200 and
                    // startCoord 11 the step is 189/40 = 4.725, so label 20 sits 94.5 above and
                    // below the centre at y = 100.
                    vertLine = (ActualHeight - startCoord) / 40;
                    for (int i1 = 2; i1 <= 20; i1 += 2)
                    {
                        text = new FormattedText(i1.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                    new Typeface("Arial"), 10, GridColor, dpi);
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(startCoord, yAxis - i1 * vertLine));
                        // Labels below the centre are raised by their own height, so their bottom
                        // edge rather than their top lands on the mark.
                        dc.DrawText(text, new Point(startCoord, yAxis + i1 * vertLine - text.Height));

                        // Each DrawText uses the alignment set at the time of the call. The left
                        // column therefore ends at startCoord, and the right column starts at
                        // ActualWidth - startCoord.
                        text.TextAlignment = TextAlignment.Left;
                        dc.DrawText(text, new Point(ActualWidth - startCoord, yAxis - i1 * vertLine));
                        dc.DrawText(text, new Point(ActualWidth - startCoord, yAxis + i1 * vertLine - text.Height));

                    }
                }
            }
        }
    }
}
