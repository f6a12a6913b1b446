/*
 * Draws a fixed equalizer grid: a horizontal center line, one vertical line per frequency entry,
 * optional frequency labels above and below, and symmetric numeric labels from 2 to 20 on both
 * sides. EQThumbSize sets a margin of half its value around the drawing area. GridColor feeds
 * UpdatePens, which builds the pens for the lines, while labels use the GridColor brush directly.
 * Only ShowGrid and ShowScale trigger a redraw on change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    internal partial class EQGridDisplay
    {
        /// <summary>
        /// Both pens are built from GridColor with thickness 1 and stay null until GridColor is
        /// first changed.
        /// </summary>
        private Pen _boldLine;
        private Pen _line;


        public EQGridDisplay()
        {
            InitializeComponent();
            // The list property has no default, so each instance gets its own list here; OnRender
            // iterates it without a null check.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof (Brush), typeof (EQGridDisplay),
                new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// Thumb size in pixels, default 22; half of it, by integer division, is the margin kept on
        /// every side.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register("EQThumbSize", typeof (int), typeof (EQGridDisplay),
                new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof (List<Frequency>),
                typeof (EQGridDisplay));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof (bool), typeof (EQGridDisplay),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof (bool), typeof (EQGridDisplay),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private void UpdatePens(Brush resourceKey)
        {
            _boldLine = new Pen(resourceKey, 1);
            _boldLine.Freeze();
            _line = new Pen(resourceKey, 1);
            _line.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((EQGridDisplay) source).UpdatePens((Brush) e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush) GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        public int EQThumbSize
        {
            get { return (int) GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>) GetValue(GridFrequenciesProperty); }
        }

        public bool ShowGrid
        {
            get { return (bool) GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool ShowScale
        {
            get { return (bool) GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (ShowGrid)
            {
                // The usable width is always cut into 11 columns, whatever the number of
                // frequencies: width 572 with thumb 22 gives 550 / 11 = 50, so entry k is drawn at
                // 50k + 11.
                var gridWidth = (ActualWidth - EQThumbSize)/11;
                double y;
                // Integer division: a thumb size of 23 also gives 11.
                var half = EQThumbSize/2;
                var centerHeight = ActualHeight/2;
                FormattedText text;
                var i = 1;

                // The center line runs between the left and right margins at mid height.
                dc.DrawLine(_boldLine, new Point(half, ActualHeight/2),
                    new Point(ActualWidth - half, ActualHeight/2));
                foreach (var t in GridFrequencies)
                {
                    y = gridWidth*i;
                    i++;
                    dc.DrawLine(_boldLine, new Point(y + half, half), new Point(y + half, ActualHeight - half));
                    if (ShowScale)
                    {
                        // Below 1000 the value prints as is; otherwise it is shown in thousands,
                        // rounded to a whole number, with a literal " K", so 2000 shows as 2 K.
                        if (t.Value < 1000)
                            text = new FormattedText(t.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        else
                            text = new FormattedText((t.Value/1000).ToString("0 K"),
                                System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        text.TextAlignment = TextAlignment.Right;
                        // Right-aligned at the line's x, one label sits 10 pixels above the top
                        // margin and one starts at the bottom margin.
                        dc.DrawText(text, new Point(y + half, half - 10));
                        dc.DrawText(text, new Point(y + half, ActualHeight - half));
                    }
                }
                if (ShowScale)
                {
                    // The step is 1/40 of the inner height, so label 20 lands at center plus or
                    // minus half the inner height, exactly on the margins: height 422 with thumb
                    // 22 gives step 10 and puts the upper label 20 at 211 - 200 = 11.
                    y = (ActualHeight - 2*half)/40;
                    for (var i2 = 2; i2 <= 20; i2 += 2)
                    {
                        text = new FormattedText(i2.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"), 10, GridColor);
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(half, centerHeight - i2*y));
                        // Below the center the text height is subtracted so the label's bottom,
                        // not its top, sits on the mark, mirroring the upper label.
                        dc.DrawText(text, new Point(half, centerHeight + i2*y - text.Height));
                        text.TextAlignment = TextAlignment.Left;
                        // Left labels end at the left margin and right labels start at the right
                        // margin.
                        dc.DrawText(text, new Point(ActualWidth - half, centerHeight - i2*y));
                        dc.DrawText(text, new Point(ActualWidth - half, centerHeight + i2*y - text.Height));
                    }
                }
            }
        }
    }
}
