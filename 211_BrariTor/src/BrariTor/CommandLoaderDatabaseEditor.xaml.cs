/*
 * Draws a grid over the control: a horizontal line through the middle, one vertical line per
 * GridFrequencies entry, and optional frequency and step labels. Assigning GridColor runs the
 * change callback, which builds the frozen pens that OnRender strokes with. The callback never
 * runs for the default transparent colour, so no pen exists until GridColor is assigned. The grid
 * is inset on every side by half of EQThumbSize, and OnRender reads the list that the constructor
 * created each time it draws.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    internal partial class CommandLoaderDatabaseEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Pen used for every grid line; it stays null until GridColor is first assigned.
        /// </summary>
        private Pen outputID;
        private Pen firstLog;

        public CommandLoaderDatabaseEditor() {
            InitializeComponent();
            // Gives each instance its own list, because a list placed in the registration metadata
            // would be one object shared by every control of this type.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(nameof(GridColor), typeof(Brush), typeof(CommandLoaderDatabaseEditor), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// The default is 22 pixels. OnRender halves it with integer division, so 23 gives 11, to
        /// get the inset.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register(nameof(EQThumbSize), typeof(int), typeof(CommandLoaderDatabaseEditor), new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(nameof(GridFrequencies), typeof(List<Frequency>), typeof(CommandLoaderDatabaseEditor));

        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(nameof(ShowGrid), typeof(bool), typeof(CommandLoaderDatabaseEditor), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(nameof(ShowScale), typeof(bool), typeof(CommandLoaderDatabaseEditor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Builds both pens at thickness 1 from the new brush and freezes them, so they can't be
        /// changed afterwards.
        /// </summary>
        void BatchBuildMemory(Brush outputID) {
            this.outputID = new Pen(outputID, 1);
            this.outputID.Freeze();
            firstLog = new Pen(outputID, 1);
            firstLog.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ((CommandLoaderDatabaseEditor)source).BatchBuildMemory((Brush)e.NewValue);
        }

        public Brush GridColor {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        public int EQThumbSize {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        /// <summary>
        /// Read-only, so callers add entries to the list the constructor made rather than replacing
        /// it.
        /// </summary>
        public List<Frequency> GridFrequencies {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
        }

        public bool ShowGrid {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool ShowScale {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);
            if (ShowGrid) {
                // Splits the inner width into 11 equal steps, and the n-th frequency sits n steps
                // in. Example: ActualWidth 242 and EQThumbSize 22 give (242 - 22) / 11 = 20, so
                // the first line lands at 20 + 11 = 31.
                double port = (ActualWidth - EQThumbSize) / 11;
                double x;
                double nodeLabelPointSurface = EQThumbSize / 2;
                double y = ActualHeight / 2;
                FormattedText formattedText;
                int logIndex = 1;

                // Horizontal Line

                dc.DrawLine(outputID, new Point(nodeLabelPointSurface, ActualHeight / 2), new Point(ActualWidth - nodeLabelPointSurface, ActualHeight / 2));

                // Vertical Lines

                foreach (Frequency frequency in GridFrequencies) {
                    x = port * logIndex;
                    logIndex++;
                    dc.DrawLine(outputID, new Point(x + nodeLabelPointSurface, nodeLabelPointSurface), new Point(x + nodeLabelPointSurface, ActualHeight - nodeLabelPointSurface));

                    // Draw Scales

                    if (ShowScale) {
                        // Values under 1000 print as they are; larger ones are divided by 1000 and
                        // get a K suffix, so 2000 reads "2 K".
                        if (frequency.Value < 1000)
                            formattedText = new FormattedText(frequency.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        else
                            formattedText = new FormattedText((frequency.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);

                        // With right alignment and no width limit, the text ends at the line's x,
                        // so each label sits just left of its line.
                        formattedText.TextAlignment = TextAlignment.Right;

                        // One copy sits 10 pixels above the line's top end and the other at its
                        // bottom end.
                        dc.DrawText(formattedText, new Point(x + nodeLabelPointSurface, nodeLabelPointSurface - 10));
                        dc.DrawText(formattedText, new Point(x + nodeLabelPointSurface, ActualHeight - nodeLabelPointSurface));

                    }
                }

                if (ShowScale) {

                    // Horizontal Scales

                    y = (ActualHeight - 2 * nodeLabelPointSurface) / 40;
                    // y is one fortieth of the inner height, so i = 20 reaches half of it. With
                    // ActualHeight 222 and EQThumbSize 22, y is 5, and i = 20 puts labels 100
                    // above and below the centre, on the inner edges.
                    for (int i = 2; i <= 20; i += 2) {
                        formattedText = new FormattedText(i.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);

                        formattedText.TextAlignment = TextAlignment.Right;

                        dc.DrawText(formattedText, new Point(nodeLabelPointSurface, ActualHeight / 2 - i * y));
                        // Labels below the centre move up by their own height so that their bottom
                        // rests on the step.
                        dc.DrawText(formattedText, new Point(nodeLabelPointSurface, ActualHeight / 2 + i * y - formattedText.Height));

                        // The left copies end at the left inset and the right copies start at the
                        // right inset, keeping both labels outside the lines.
                        formattedText.TextAlignment = TextAlignment.Left;

                        dc.DrawText(formattedText, new Point(ActualWidth - nodeLabelPointSurface, ActualHeight / 2 - i * y));
                        dc.DrawText(formattedText, new Point(ActualWidth - nodeLabelPointSurface, ActualHeight / 2 + i * y - formattedText.Height));
                    }
                }
            }
        }
    }
}
