/*
 * Paints an equalizer backdrop directly in OnRender: a horizontal centre line, one vertical line
 * per entry in GridFrequencies, and, when ShowScale is set, frequency labels above and below each
 * line plus amount labels 2 to 20 on both sides of the centre. Every position is derived from
 * ActualWidth, ActualHeight and EQThumbSize, and half a thumb is left as a margin on each edge.
 * The pens are built by CreatePens, which runs only from the GridColor change callback, so they
 * stay null until GridColor gets a value other than its Transparent default. Nothing is drawn
 * while ShowGrid is false.
 */
#region Using Directives

using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

#endregion Using Directives

namespace BrariTor
{
    internal partial class EQGridDisplay
    {
        //-------------------------------------------------------------------
        // Data Members
        //-------------------------------------------------------------------

        private Pen m_GridPen;
        private Pen m_SquarePen;

 

        //-------------------------------------------------------------------
        // Methods
        //-------------------------------------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public EQGridDisplay()
        {
            InitializeComponent();
            // Each instance gets its own list here, because a list given as the metadata default
            // would be one object shared by every EQGridDisplay.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        /// <summary>
        /// Builds two 1-unit pens from the same brush and freezes them, which makes them read-only
        /// and lets WPF render them without tracking changes; a later GridColor change replaces
        /// both pens rather than editing them.
        /// </summary>
        private void CreatePens(Brush brush)
        {
            m_GridPen = new Pen(brush, 1);
            m_GridPen.Freeze();

            m_SquarePen = new Pen(brush, 1);
            m_SquarePen.Freeze();
        }

        #region Public DependencyProperties
        //-------------------------------------------------------------------
        // Public Fields
        //-------------------------------------------------------------------

        /// <summary>
        /// GridColor DependencyProperty
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register(
                "GridColor",
                typeof(Brush),
                typeof(EQGridDisplay),
                new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// Default 22. Half of it is the margin on every edge, and the whole value is taken off the
        /// width that the grid lines share. It has no change callback and no AffectsRender flag, so
        /// changing it does not schedule a redraw by itself.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register(
                "EQThumbSize",
                typeof(int),
                typeof(EQGridDisplay),
                new PropertyMetadata(22));

        /// <summary>
        /// GridFrequencies DependencyProperty
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(
                "GridFrequencies",
                typeof(List<Frequency>),
                typeof(EQGridDisplay));

        /// <summary>
        /// ShowGrid DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(
                "ShowGrid",
                typeof(bool),
                typeof(EQGridDisplay),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// ShowScale DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register(
                "ShowScale",
                typeof(bool),
                typeof(EQGridDisplay),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// GridColor property
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// EQThumbSize property
        /// </summary>
        public int EQThumbSize
        {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }

        /// <summary>
        /// GridFrequencies property
        /// </summary>
        public List<Frequency> GridFrequencies
        {
            // Getter only: callers add Frequency entries to the list the constructor created, and
            // OnRender reads each entry's Value in list order.
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
        }

        /// <summary>
        /// ShowGrid property
        /// </summary>
        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// ShowScale property
        /// </summary>
        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        #endregion Public DependencyProperties

        #region Publisher EventHandlers

        /// <summary>
        /// Runs whenever GridColor's effective value changes and rebuilds both pens from the new
        /// brush; assigning the same brush again does not trigger it.
        /// </summary>
        private static void OnGridColorPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((EQGridDisplay)source).CreatePens((Brush)e.NewValue);
        }

        #endregion

        /// <summary>
        /// The two sections below reuse lineSpacing and formatedText, first for the frequency axis
        /// and then for the amount axis.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // ShowGrid gates everything, including the labels, so ShowScale only has an effect
            // while ShowGrid is true.
            if (ShowGrid)
            {
                //----------------------------------
                // Initialize
                //----------------------------------

                double lineSpacing = (ActualWidth - EQThumbSize) / 11;
                double lineHorizontalPos;
                double lineVertialPos;
                FormattedText formatedText;

                // This is integer division, so a thumb of 22 gives a margin of 11 and a thumb of
                // 23 also gives 11. With ActualWidth 264 the spacing is (264 - 22) / 11 = 22, and
                // vertical lines fall at x = 22 * i + 11, that is 33, 55 and onward; ten
                // frequencies end at 231, and an eleventh would land on the right margin at 253.
                lineVertialPos = EQThumbSize/2;

                //----------------------------------
                // Create Grid of Frequencies
                //----------------------------------

                int i = 1;
                // The centre line runs at half the height between the left and right margins and
                // is drawn once, before the frequency loop.
                dc.DrawLine(m_GridPen, new Point(lineVertialPos, ActualHeight / 2), new Point(ActualWidth - lineVertialPos, ActualHeight / 2));
                foreach (Frequency val in GridFrequencies)
                {
                    // i starts at 1, so the first vertical line sits one spacing inside the left
                    // margin rather than on it.
                    lineHorizontalPos = lineSpacing * i;
                    i++;

                    // Draw Vertical Lines.
                    dc.DrawLine(m_GridPen, new Point(lineHorizontalPos + lineVertialPos, lineVertialPos), 
                        new Point(lineHorizontalPos + lineVertialPos, ActualHeight - lineVertialPos));

                    //----------------------------------
                    // Create Scale Points
                    //----------------------------------

                    if (ShowScale)
                    {
                        // Values under 1000 are printed as they are, using the current culture's
                        // number format because ToString gets no culture. Larger values are
                        // divided by 1000 and printed with the custom format "0 K", which rounds
                        // to a whole number, so 16000 shows as "16 K".
                        if (val.Value < 1000)
                            formatedText = new FormattedText(
                                val.Value.ToString(),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                10,
                                GridColor);
                        else
                            formatedText = new FormattedText(
                                (val.Value / 1000).ToString("0 K"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                10,
                                GridColor);
                        
                        // With right alignment, the x given to DrawText is where the text ends, so
                        // each label sits just left of its line.
                        formatedText.TextAlignment = TextAlignment.Right;

                        // The top label starts 10 units, the font size, above the line's upper
                        // end, so it lands in the margin above the grid.
                        dc.DrawText(formatedText,
                            new Point(lineHorizontalPos + lineVertialPos, lineVertialPos - 10));
                        
                        // The same text object is drawn a second time with its top at the line's
                        // lower end, under the grid.
                        dc.DrawText(formatedText,
                            new Point(lineHorizontalPos + lineVertialPos, ActualHeight - lineVertialPos));

                    }
                }

                //----------------------------------
                // Create Grid of Amounts
                //----------------------------------
                
                if (ShowScale)
                {
                    // Each amount step is the height less one margin, divided by 40, which gives
                    // 20 steps on each side of the centre. For example, height 211 with margin 11
                    // gives 5 per step, which puts label 20 at 105.5 - 100 = 5.5.
                    lineSpacing = (ActualHeight - lineVertialPos) / 40;

                    // Produces ten labels, 2, 4 and so on up to 20. These are text only; no
                    // horizontal lines are drawn for them.
                    for (int line = 2; line <= 20; line+=2)
                    {
                        // Print Strings for positive amounts
                        formatedText = new FormattedText(
                            line.ToString(), 
                            CultureInfo.InvariantCulture, 
                            FlowDirection.LeftToRight, 
                            new Typeface("Arial"), 
                            10, 
                            GridColor);

                        formatedText.TextAlignment = TextAlignment.Right;
                        
                        // On the left side the text is right-aligned to end at the left margin.
                        // Above the centre the label's top is at the mark; below it, the label is
                        // raised by its own height so that its bottom is at the mark.
                        dc.DrawText(formatedText, new Point(lineVertialPos, ActualHeight / 2 - line * lineSpacing));
                        dc.DrawText(formatedText, new Point(lineVertialPos, ActualHeight / 2 + line * lineSpacing -  formatedText.Height));

                        // The alignment is switched on the same object, so the right-side copies
                        // start at the right margin and run outward, mirroring the left side.
                        formatedText.TextAlignment = TextAlignment.Left;
                        dc.DrawText(formatedText, new Point(ActualWidth - lineVertialPos, ActualHeight / 2 - line * lineSpacing));
                        dc.DrawText(formatedText, new Point(ActualWidth - lineVertialPos, ActualHeight / 2 + line * lineSpacing - formatedText.Height));
                    }
                }
                
            }
        }
    }
}
