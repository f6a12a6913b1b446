/*
 * Draws a grid behind the control. It draws a horizontal center line and one vertical line per
 * entry in GridFrequencies. When ShowScale is set, it also draws frequency labels above and below
 * each line and a 2 to 20 scale down both sides. All geometry is inset by half of EQThumbSize at
 * every edge. Lines are stroked with a pen rebuilt when GridColor changes, while the labels paint
 * with the GridColor brush directly.
 */
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for LineMethodTree.xaml
    /// </summary>
    internal partial class LineMethodTree : UserControl
    {
        public static readonly System.Windows.DependencyProperty GridColorProperty = System.Windows.DependencyProperty.Register("GridColor", typeof(System.Windows.Media.Brush), typeof(LineMethodTree), new System.Windows.PropertyMetadata(System.Windows.Media.Brushes.Transparent, new System.Windows.PropertyChangedCallback(OnGridColorPropertyChanged)));

        /// <summary>
        /// Default 22 px; OnRender insets the grid by half of it (11 px by default) on each side
        /// and subtracts the whole of it from the width before dividing it into columns.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EQThumbSizeProperty = System.Windows.DependencyProperty.Register("EQThumbSize", typeof(int), typeof(LineMethodTree), new System.Windows.PropertyMetadata(22));

        /// <summary>
        /// Registered without a default, so the constructor supplies the list; the wrapper below
        /// has no setter, so callers fill this list in place.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GridFrequenciesProperty = System.Windows.DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(LineMethodTree));

        public static readonly System.Windows.DependencyProperty ShowGridProperty = System.Windows.DependencyProperty.Register("ShowGrid", typeof(bool), typeof(LineMethodTree), new System.Windows.FrameworkPropertyMetadata(true, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly System.Windows.DependencyProperty ShowScaleProperty = System.Windows.DependencyProperty.Register("ShowScale", typeof(bool), typeof(LineMethodTree), new System.Windows.FrameworkPropertyMetadata(false, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Built only by UpdateGridPens, so it stays unset until GridColor is first changed away
        /// from its Transparent default; the change callback does not run for the default value.
        /// </summary>
        private Pen GridPen;
        private Pen _borderPen;

        public LineMethodTree()
        {
            InitializeComponent();

            // Gives each instance its own list; without it the property would read null and the
            // foreach in OnRender would throw.
            this.SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        private void UpdateGridPens(System.Windows.Media.Brush brush)
        {
            // Freezing makes the pen immutable, so WPF can reuse it across renders without
            // tracking changes.
            GridPen = new Pen(brush, 1);
            GridPen.Freeze();

            _borderPen = new Pen(brush, 1);
            _borderPen.Freeze();
        }

        private static void OnGridColorPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LineMethodTree)source).UpdateGridPens((System.Windows.Media.Brush)e.NewValue);
        }

        public System.Windows.Media.Brush GridColor
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(GridColorProperty);
            }

            set
            {
                SetValue(GridColorProperty, value);
            }
        }

        public int EQThumbSize
        {
            get
            {
                return (int)GetValue(EQThumbSizeProperty);
            }

            set
            {
                SetValue(EQThumbSizeProperty, value);
            }
        }

        public List<Frequency> GridFrequencies
        {
            get
            {
                return (List<Frequency>)GetValue(GridFrequenciesProperty);
            }
        }

        public bool ShowGrid
        {
            get
            {
                return (bool)GetValue(ShowGridProperty);
            }
            set
            {
                SetValue(ShowGridProperty, value);
            }
        }

        public bool ShowScale
        {
            get
            {
                return (bool)GetValue(ShowScaleProperty);
            }
            set
            {
                SetValue(ShowScaleProperty, value);
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid)
            {
                // The width between the two insets is split into 11 equal columns. For example,
                // width 352 with thumb 22 gives w = 30 and lines at 41, 71, ... 311, so ten
                // frequencies fill the inner column boundaries.
                double w = (ActualWidth - EQThumbSize) / 11;
                double x;

                // Integer division: an odd thumb size such as 23 still gives r = 11.
                double r = EQThumbSize / 2;

                double centerHeight = ActualHeight / 2;


                int i = 1;

                FormattedText text;

                // Passing the display's pixels-per-dip keeps label glyphs scaled correctly on
                // high-DPI screens.
                double DPI = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                dc.DrawLine(GridPen, new System.Windows.Point(r, centerHeight), new System.Windows.Point(ActualWidth - r, centerHeight));

                foreach (Frequency g in GridFrequencies)
                {
                    // i starts at 1, so the first line sits one column in from the left inset
                    // rather than on it.
                    x = w * i;
                    i++;

                    dc.DrawLine(GridPen, new System.Windows.Point(x + r, r), new System.Windows.Point(x + r, ActualHeight - r));

                    if (ShowScale)
                    {
                        // Values under 1000 are printed as they are; larger ones are shown in
                        // thousands with a K suffix, e.g. 12000 becomes 12 and formats as "12 K".
                        if (g.Value < 1000)
                        {
                            text = new FormattedText(g.Value.ToString(), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, DPI);
                        }
                        else
                        {
                            text = new FormattedText((g.Value / 1000).ToString("0 K"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, DPI);
                        }

                        // Right alignment makes each label end at the line instead of starting
                        // there, so the text sits to its left.
                        text.TextAlignment = System.Windows.TextAlignment.Right;

                        // The top label starts 10 px (one text size) above the line's upper end,
                        // and the bottom label starts at its lower end.
                        dc.DrawText(text, new System.Windows.Point(x + r, r - 10));
                        dc.DrawText(text, new System.Windows.Point(x + r, ActualHeight - r));
                    }
                }

                if (ShowScale)
                {
                    // x is one step of the inset height divided into 40, so a label n steps from
                    // the center sits n/40 of the way and n = 20 reaches the inset edge. For
                    // example, height 422 with r = 11 gives x = 10 and labels every 20 px, the
                    // last 11 px from the top and bottom.
                    x = (ActualHeight - 2 * r) / 40;

                    for (int n = 2; n <= 20; n += 2)
                    {
                        text = new FormattedText(n.ToString(), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, DPI);
                        text.TextAlignment = System.Windows.TextAlignment.Right;

                        dc.DrawText(text, new System.Windows.Point(r, centerHeight - n * x));
                        // Labels below the center are moved up by their own height, so their
                        // bottom edge, not their top, lines up with the mark.
                        dc.DrawText(text, new System.Windows.Point(r, centerHeight + n * x - text.Height));

                        // The same FormattedText is drawn again after its alignment changes:
                        // right-aligned copies end at the left inset, and left-aligned copies
                        // start at the right inset.
                        text.TextAlignment = System.Windows.TextAlignment.Left;

                        dc.DrawText(text, new System.Windows.Point(ActualWidth - r, centerHeight - n * x));
                        dc.DrawText(text, new System.Windows.Point(ActualWidth - r, centerHeight + n * x - text.Height));
                    }
                }
            }
        }
    }
}
