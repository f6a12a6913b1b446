/*
 * Draws a grid behind its content: a horizontal centre line, one vertical line per entry in
 * GridFrequencies with optional frequency labels above and below, and optional level labels from 2
 * to 20 on both sides. Setting GridColor rebuilds the frozen pens that OnRender draws with, so
 * lines only get a real pen once GridColor has been assigned. EQThumbSize sets both the inset
 * margin and the horizontal spacing of the lines.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for EQGridDisplay.xaml
    /// </summary>
    internal partial class FileStreamConditionSet
    {
        /// <summary>
        /// Each instance gets its own list because the property registers no default. Callers fill
        /// this list, and changing its contents does not by itself trigger a redraw.
        /// </summary>
        public FileStreamConditionSet()
        {
            InitializeComponent();
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        /// <summary>
        /// The changed callback runs only when the value changes away from the Transparent default,
        /// so the pens stay unset until GridColor is assigned.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor", typeof(Brush), typeof(FileStreamConditionSet),
            new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// Default 22. Half of it, by integer division, is the inset margin used in OnRender.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register(
            "EQThumbSize", typeof(int), typeof(FileStreamConditionSet), new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(FileStreamConditionSet));

        /// <summary>
        /// BindsTwoWayByDefault makes bindings to this property write back to their source without
        /// an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            "ShowGrid", typeof(bool), typeof(FileStreamConditionSet),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
            "ShowScale", typeof(bool), typeof(FileStreamConditionSet),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        Pen wrapperLength;
        Pen wrapperAvailable;

        static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FileStreamConditionSet dialog = (FileStreamConditionSet)source;
            dialog.DeployCommand((Brush)e.NewValue);
        }

        /// <summary>
        /// Builds 1-pixel pens from the new brush and freezes them so they can no longer change and
        /// render cheaply. The parameter shadows the field, hence the use of this.
        /// </summary>
        void DeployCommand(Brush wrapperLength)
        {
            this.wrapperLength = new Pen(wrapperLength, 1);
            this.wrapperLength.Freeze();
            wrapperAvailable = new Pen(wrapperLength, 1);
            wrapperAvailable.Freeze();
        }

        public Brush GridColor
        {
            get => (Brush)GetValue(GridColorProperty);
            set => SetValue(GridColorProperty, value);
        }

        public int EQThumbSize
        {
            get => (int)GetValue(EQThumbSizeProperty);
            set => SetValue(EQThumbSizeProperty, value);
        }

        public List<Frequency> GridFrequencies => (List<Frequency>)GetValue(GridFrequenciesProperty);

        public bool ShowGrid
        {
            get => (bool)GetValue(ShowGridProperty);
            set => SetValue(ShowGridProperty, value);
        }

        public bool ShowScale
        {
            get => (bool)GetValue(ShowScaleProperty);
            set => SetValue(ShowScaleProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (ShowGrid)
            {
                // horizontal distance between the frequency lines
                double step = (ActualWidth - EQThumbSize) / 11;
                double x;
                // EQThumbSize / 2 is integer division, so a size of 23 gives 11. With width 242
                // and size 22, step is 20 and margin is 11, so line n sits at 20n + 11, and an
                // eleventh line would land on the right inset at 231.
                double margin = EQThumbSize / 2;
                double middle = ActualHeight / 2;
                FormattedText text;
                int index = 1;

                // centre line
                dc.DrawLine(wrapperLength, new Point(margin, ActualHeight / 2), new Point(ActualWidth - margin, ActualHeight / 2));

                // index starts at 1, so no line is drawn on the left inset. Each line runs from
                // the top inset to the bottom inset.
                foreach (Frequency frequency in GridFrequencies)
                {
                    x = step * index;
                    index++;
                    dc.DrawLine(wrapperLength, new Point(x + margin, margin), new Point(x + margin, ActualHeight - margin));
                    if (ShowScale)
                    {
                        // Values below 1000 are printed as they are, in the current culture's
                        // number format. Larger ones are divided by 1000 and rounded to a whole
                        // number, so 16000 becomes "16 K".
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(frequency.Value.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), 10, GridColor);
                        }
                        else
                        {
                            text = new FormattedText((frequency.Value / 1000).ToString("0 K"), CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        }
                        // Right alignment makes each label end at its line. One copy sits 10 units
                        // above the top inset and the other starts at the bottom inset.
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(x + margin, margin - 10));
                        dc.DrawText(text, new Point(x + margin, ActualHeight - margin));
                    }
                }

                // level labels above and below the centre line on both sides
                if (ShowScale)
                {
                    // unit is a fortieth of the height less the margin, so level 20 sits half of
                    // that span from the centre. With height 200 and margin 11, unit is 4.725 and
                    // level 20 is 94.5 above and below the centre.
                    double unit = (ActualHeight - margin) / 40;
                    for (int level = 2; level <= 20; level += 2)
                    {
                        text = new FormattedText(level.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                            new Typeface("Arial"), 10, GridColor);
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(margin, middle - level * unit));
                        // Lower labels are raised by their own height so that their bottom edge,
                        // not their top, meets the level position.
                        dc.DrawText(text, new Point(margin, middle + level * unit - text.Height));
                        // The same text object is reused. Right-aligned, it ends at the left
                        // inset; left-aligned, it starts at the right inset.
                        text.TextAlignment = TextAlignment.Left;
                        dc.DrawText(text, new Point(ActualWidth - margin, middle - level * unit));
                        dc.DrawText(text, new Point(ActualWidth - margin, middle + level * unit - text.Height));
                    }
                }
            }
        }
    }
}
