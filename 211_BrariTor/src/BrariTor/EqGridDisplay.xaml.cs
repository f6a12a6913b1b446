/*
 * Draws an equalizer background grid with WPF: a horizontal centre line, one vertical line for
 * each entry in GridFrequencies, and, when ShowScale is set, frequency labels above and below each
 * line plus gain labels from 2 to 20 on both sides. OnRender does all the drawing using the
 * current ActualWidth, ActualHeight and EQThumbSize. The lines use a frozen pen that is rebuilt
 * whenever GridColor changes. The labels use the GridColor brush directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PRIRORA.DisplayUtils;


namespace BrariTor {
    /// <summary>
    /// Container class to display an PRIRORANetEQDrive
    /// </summary>
    internal partial class VectorCollectionDriveConverter : UserControl {

        #region dependency properties
        /// <summary>
        /// Transparent is the default colour, and the change callback runs only when a different
        /// value is set, so the pens are first created when GridColor is assigned.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
                DependencyProperty.Register("GridColor", typeof(Brush), typeof(VectorCollectionDriveConverter),
                    new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged)));

        /// <summary>
        /// Default of 22 pixels. Half of this value is used as the inset on every edge of the grid.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register("EQThumbSize", typeof(int), typeof(VectorCollectionDriveConverter), new PropertyMetadata(22));

        /// <summary>
        /// Registered without a default value, so the constructor supplies the list.
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(VectorCollectionDriveConverter));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(VectorCollectionDriveConverter),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(VectorCollectionDriveConverter),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        #endregion dependency properties

        #region attributes
        private Pen linePen;
        private Pen graticle;
        #endregion attributes

        #region constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public VectorCollectionDriveConverter() {
            InitializeComponent();
            // Gives each control its own empty list. Without it, GridFrequencies would return null
            // and the loop in OnRender would throw whenever ShowGrid is true.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }
        #endregion constructors

        #region static methods
        /// <summary>
        /// Frozen pens cannot be modified, so a colour change builds new pens rather than editing
        /// the old ones.
        /// </summary>
        private void UpdatePens(Brush color) {
            this.linePen = new Pen(color, 1);
            this.linePen.Freeze();

            graticle = new Pen(color, 1);
            graticle.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source,
                                                        DependencyPropertyChangedEventArgs e) {
            ((VectorCollectionDriveConverter)source).UpdatePens((Brush)e.NewValue);
        }
        #endregion static methods

        #region properties

        /// <summary>
        /// Gets and sets the control color
        /// </summary>
        public Brush GridColor {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// Gets and sets the EQ thumb size
        /// </summary>
        public int EQThumbSize {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        /// <summary>
        /// Gets the list of frequencies to define the grid notches
        /// </summary>
        public List<Frequency> GridFrequencies {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
        }

        /// <summary>
        /// Gets and sets whether to display the control grid
        /// </summary>
        public bool ShowGrid {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// Gets and sets whether to display the grid scale
        /// </summary>
        public bool ShowScale {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }
        #endregion properties

        #region internal methods

        /// <summary>
        /// Vertical lines are spaced at one eleventh of the width minus the thumb size, starting
        /// one spacing in from the left inset.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);

            if (ShowGrid) {
                // For example, a width of 442 and a thumb size of 22 give (442 - 22) / 11 ≈ 38.18
                // pixels between lines.
                double frequencySpacing = (this.ActualWidth - EQThumbSize) / 11.0; //x
                double frequencyPosition;
                // Integer division, so a thumb size of 22 gives 11 and a thumb size of 23 also
                // gives 11.
                double halfThumbSize = EQThumbSize / 2;
                double centre = this.ActualHeight / 2.0;
                FormattedText gainIndicator;
                // Starts at 1 so that no vertical line is drawn on the left inset itself.
                int c = 1;

                // Passing the display's pixels-per-DIP keeps the text correctly sized on high-DPI
                // screens.
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                //centreline
                dc.DrawLine(linePen, new Point(halfThumbSize, this.ActualHeight / 2.0), new Point(this.ActualWidth - halfThumbSize, this.ActualHeight / 2.0));

                foreach (Frequency f in GridFrequencies) {
                    frequencyPosition = frequencySpacing * c;
                    c++;
                    //vertical grid lines
                    dc.DrawLine(linePen, new Point(frequencyPosition + halfThumbSize, halfThumbSize), new Point(frequencyPosition + halfThumbSize, this.ActualHeight - halfThumbSize));
                    if (ShowScale) {
                        //frequency scale

                        if (f.Value < 1000) {
                            gainIndicator = new FormattedText(f.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        } else {
                            gainIndicator = new FormattedText((f.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        }
                        // With right alignment the text ends at the given x, so each label sits
                        // just left of its line.
                        gainIndicator.TextAlignment = TextAlignment.Right;
                        // Drawn 10 pixels (the font size) above the grid's top inset. The second
                        // label is drawn at the bottom inset.
                        dc.DrawText(gainIndicator, new Point(frequencyPosition + halfThumbSize, halfThumbSize - 10));
                        dc.DrawText(gainIndicator, new Point(frequencyPosition + halfThumbSize, this.ActualHeight - halfThumbSize));
                    }
                }

                if (ShowScale) {
                    //gain scale
                    frequencySpacing = (this.ActualHeight - halfThumbSize) / 40.0;
                    for (int gi = 2; gi <= 20; gi += 2) {
                        gainIndicator = new FormattedText(gi.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
                        gainIndicator.TextAlignment = TextAlignment.Right;
                        dc.DrawText(gainIndicator, new Point(halfThumbSize, centre - gi * frequencySpacing));
                        // Subtracting the text height makes the labels below the centre line end
                        // at their mark rather than start at it.
                        dc.DrawText(gainIndicator, new Point(halfThumbSize, centre + gi * frequencySpacing - gainIndicator.Height));

                        // The same text object is drawn again, left-aligned, so the copy at the
                        // right edge extends inward from the right inset.
                        gainIndicator.TextAlignment = TextAlignment.Left;
                        dc.DrawText(gainIndicator, new Point(this.ActualWidth - halfThumbSize, centre - gi * frequencySpacing));
                        dc.DrawText(gainIndicator, new Point(this.ActualWidth - halfThumbSize, centre + gi * frequencySpacing - gainIndicator.Height));
                    }
                }
            }

        }
        #endregion internal methods
    }
}
