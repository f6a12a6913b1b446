/*
 * Draws the grid and optional labels behind the equalizer thumbs. The constructor gives each
 * control its own empty frequency list, a GridColor change rebuilds the frozen pens, and OnRender
 * reads the dependency properties to lay everything out. Lines are inset by half of EQThumbSize. A
 * horizontal centre line is drawn first, then one vertical line for each entry in GridFrequencies.
 * With ShowScale on, each vertical line gets a frequency label above and below it, and gain marks
 * from 2 to 20 are written at both side edges.
 */
using PRIRORA.DisplayUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{
    #region EQGridMemoryResolver

    /// <summary>
    /// Grid drawn behind the thumbs of the Eq Display
    /// </summary>
    internal partial class OutlineEventArgsMemoryResolver
    {
        /// <summary>
        /// Pen for the grid lines
        /// </summary>
        private Pen gridPen;

        /// <summary>
        /// Second pen in the grid colour
        /// </summary>
        private Pen scalePen;

        # region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public OutlineEventArgsMemoryResolver()
        {
            this.InitializeComponent();
            // Setting the list per instance stops every control from sharing one list, as a List
            // default in the property metadata would. GridFrequencies has no setter, so entries
            // are added to this list.
            this.SetValue(OutlineEventArgsMemoryResolver.GridFrequenciesProperty, new List<Frequency>());
        }

        # endregion

        # region Public Dependency Properties

        /// <summary>
        /// GridColorProperty
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register("GridColor", typeof(Brush), 
            typeof(OutlineEventArgsMemoryResolver), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// EQThumbSizeProperty
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register("EQThumbSize", typeof(Int32), 
            typeof(OutlineEventArgsMemoryResolver), new PropertyMetadata(22));

        /// <summary>
        /// GridFrequenciesProperty
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(OutlineEventArgsMemoryResolver));

        /// <summary>
        /// ShowGridProperty
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(Boolean), typeof(OutlineEventArgsMemoryResolver),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// ShowScaleProperty
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(Boolean), typeof(OutlineEventArgsMemoryResolver),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        # endregion

        # region Private Methods

        /// <summary>
        /// CreatePens
        /// </summary>
        private void CreatePens(Brush brush)
        {
            // The pens exist only after GridColor is assigned, because the Transparent default
            // never raises the change callback.
            this.gridPen = new Pen(brush, 1);
            this.gridPen.Freeze();

            scalePen = new Pen(brush, 1);
            scalePen.Freeze();

        }

        /// <summary>
        /// OnGridColorPropertyChanged
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast holds because the callback is registered only on this type's
            // GridColor property.
            OutlineEventArgsMemoryResolver display = (OutlineEventArgsMemoryResolver)source;
            // GridColor has no AffectsRender flag and no redraw is requested here, so the new
            // colour appears at the next render pass.
            display.CreatePens((Brush)e.NewValue);
        }

        # endregion

        # region Public Methods

        /// <summary>
        /// GridColor
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)(GetValue(GridColorProperty)); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// EQThumbSize
        /// </summary>
        public int EQThumbSize
        {
            get { return (int)(GetValue(EQThumbSizeProperty)); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        /// <summary>
        /// GridFrequencies
        /// </summary>
        public List<Frequency> GridFrequencies
        {
            // The property is read-only, so callers change the grid by changing the contents of
            // the returned list.
            get { return (List<Frequency>)(GetValue(GridFrequenciesProperty)); }
        }

        /// <summary>
        /// ShowGrid
        /// </summary>
        public Boolean ShowGrid
        {
            get { return (Boolean)(GetValue(ShowGridProperty)); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// ShowScale
        /// </summary>
        public Boolean ShowScale
        {
            get { return (Boolean)(GetValue(ShowScaleProperty)); }
            set { SetValue(ShowScaleProperty, value); }
        }
        # endregion

        # region Overrides

        /// <summary>
        /// OnRender
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid)
            {
                // Set standard positions and sizes for the thumbs, 22 (is the normal thumb size) 
                Double offset = (this.ActualWidth - EQThumbSize) / 11;              
                // EQThumbSize is an int, so EQThumbSize / 2 is integer division: 22 gives an inset
                // of 11, and 23 also gives 11.
                Double _offset = 0, gridresolution = EQThumbSize / 2, half = this.ActualHeight / 2;              
                FormattedText formattedText;

                int k = 1;
                // The centre line runs between the left and right insets at half the height.
                dc.DrawLine(gridPen, new Point(gridresolution, this.ActualHeight / 2), new Point(this.ActualWidth - gridresolution, this.ActualHeight / 2));
                foreach (Frequency frequency in GridFrequencies)
                {
                    // k starts at 1, so no line sits on the left inset. With width 400 and thumb
                    // 22, offset is 378 / 11 = 34.36, so the first line is at x = 45.4. Ten
                    // frequencies fill the eleven gaps, an eleventh lands on the right inset, and
                    // any more go past it.
                    _offset = offset * k;
                    k++;
                    // Each vertical line stops at the top and bottom insets.
                    dc.DrawLine(gridPen, new Point(_offset + gridresolution, gridresolution), new Point(_offset + gridresolution, this.ActualHeight - gridresolution));

                    if (ShowScale)
                    {
                        // Values of 1000 or more are divided by 1000 and written with "0 K", so
                        // 16000 becomes "16 K". Smaller values use the default ToString.
                        if (frequency.Value < 1000)
                        {
                            formattedText = new FormattedText(frequency.Value.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        }
                        else
                        {
                            formattedText = new FormattedText(((frequency.Value / 1000)).ToString("0 K"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        }
                        // With right alignment and no MaxTextWidth, the label ends at the drawing
                        // point, so it sits just left of its line.
                        formattedText.TextAlignment = TextAlignment.Right;
                        // The top label starts 10 units above the line's upper end, which matches
                        // the size-10 font. The bottom label starts at the line's lower end.
                        dc.DrawText(formattedText, new Point(_offset + gridresolution, gridresolution - 10));
                        dc.DrawText(formattedText, new Point(_offset + gridresolution, this.ActualHeight - gridresolution));
                    }
                }

                if (ShowScale)
                { 
                    // Gain labels from 2 to 20 on both sides, above and below the centre line
                    _offset = (this.ActualHeight - gridresolution) / 40;
                    // The step is (height − inset) / 40, so the mark for 20 lies half of that span
                    // from the centre. With height 200 and inset 11, the step is 4.725 and the
                    // mark for 20 is at 94.5 units, at y = 5.5.
                    for (int i = 2; i <= 20; i += 2)
                    {                                           
                        formattedText = new FormattedText(i.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        formattedText.TextAlignment = TextAlignment.Right;
                        dc.DrawText(formattedText, new Point(gridresolution, half - i * _offset));
                        // Subtracting the text height puts the lower label's bottom edge on its
                        // mark, mirroring the upper label.
                        dc.DrawText(formattedText, new Point(gridresolution, half + i * _offset - formattedText.Height));

                        // The same text object is reused. Switching to left alignment makes the
                        // right-edge labels start at the right inset and run outward.
                        formattedText.TextAlignment = TextAlignment.Left;
                        dc.DrawText(formattedText, new Point(this.ActualWidth - gridresolution, half - i * _offset));
                        dc.DrawText(formattedText, new Point(this.ActualWidth - gridresolution, half + i * _offset - formattedText.Height));
                   }
                }
            }
        }
        # endregion
    }
    # endregion
}
