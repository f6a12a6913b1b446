/*
 * Paints a frequency grid in OnRender: one vertical line per GridFrequencies entry, spread evenly
 * across the width. When ShowScale is set, it also draws each frequency's label at the top and
 * bottom edges and each GridScales string down both side edges. The lines and frequency labels are
 * drawn inside a pushed GuidelineSet so the 1-unit lines snap to device pixels, and it is popped
 * before the side labels. A GridColor change rebuilds the pen at 0.7 opacity and redraws, ShowGrid
 * and ShowScale redraw through AffectsRender, and GridVariableFrequency rewrites the first
 * frequency entry and redraws.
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
    internal partial class GridDisplay
    {
        //-------------------------------------------------------------------
        // Data Members
        //-------------------------------------------------------------------

        private Pen m_GridPen;

        //-------------------------------------------------------------------
        // Constants
        //-------------------------------------------------------------------

        private static readonly double s_textHeight = 10;


        //-------------------------------------------------------------------
        // Methods
        //-------------------------------------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public GridDisplay()
        {
            InitializeComponent();
            // Each instance gets its own lists, because a list given as the metadata default would
            // be shared by every GridDisplay. GridScales has no setter, so this is the only list
            // it ever holds, and callers fill it in place.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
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
                typeof(GridDisplay),
                new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// GridVariableFrequency DependancyProperty
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register(
                "GridVariableFrequency",
                typeof(double),
                typeof(GridDisplay),
                new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        /// <summary>
        /// GridFrequencies DependencyProperty
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(
                "GridFrequencies",
                typeof(List<Frequency>),
                typeof(GridDisplay));

        /// <summary>
        /// GridScales DependencyProperty
        /// </summary>
        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register(
                "GridScales",
                typeof(List<Scale>),
                typeof(GridDisplay));

        /// <summary>
        /// ShowGrid DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(
                "ShowGrid",
                typeof(bool),
                typeof(GridDisplay),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ShowScale DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register(
                "ShowScale",
                typeof(bool),
                typeof(GridDisplay),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// GridColor property
        /// </summary>
        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        /// GridVariableFrequency Property
        /// </summary>
        public double GridVariableFrequency
        {
            // Default 1000.0. A change goes through OnGridVariableFrequencysPropertyChanged, which
            // copies the value into the first frequency entry.
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        /// <summary>
        /// GridFrequencies property
        /// </summary>
        public List<Frequency> GridFrequencies
        {
            // Unlike GridColor, this property has no change callback and no AffectsRender flag, so
            // assigning a new list does not call InvalidateVisual by itself.
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        /// <summary>
        /// GridScales property
        /// </summary>
        public List<Scale> GridScales
        {
            get { return (List<Scale>)GetValue(GridScalesProperty); }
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
        /// Rebuilds the pen and then calls InvalidateVisual, which is needed because GridColor's
        /// metadata carries no AffectsRender flag.
        /// </summary>
        private static void OnGridColorPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((GridDisplay)source).CreateGridPen((Brush)e.NewValue);
            ((GridDisplay)source).InvalidateVisual();
        }

        private void CreateGridPen(Brush brush)
        {
            // Clone gives a modifiable copy, so lowering Opacity leaves the caller's brush
            // untouched; that brush may be frozen or shared, as the ones from Brushes are. The
            // finished pen is then frozen, which makes it read-only.
            Brush b = brush.Clone();
            b.Opacity = 0.7;
            m_GridPen = new Pen(b, 1);
            m_GridPen.Freeze();
        }

        /// <summary>
        /// Only the first frequency entry is overwritten, and in place. If the list is empty, the
        /// new value is dropped. Because the entry is changed directly rather than through a
        /// property with AffectsRender, InvalidateVisual is what makes the change visible.
        /// </summary>
        private static void OnGridVariableFrequencysPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var gd = (GridDisplay) source;
            if (gd.GridFrequencies.Count >= 1)
            {

                gd.GridFrequencies[0].Value = (double)e.NewValue;
                gd.InvalidateVisual();
            }
        }

        #endregion Publisher EventHandlers
        
        /// <summary>
        /// Spacing and the guidelines depend on GridFrequencies.Count, so the list must not change
        /// between the guideline loop and the drawing loop.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid)
            {
                //----------------------------------
                // Initialize
                //----------------------------------

                FormattedText formatedText;

                double lineSpacing = ActualWidth /
                                     (GridFrequencies.Count + 1); // The addition of the variable addresses the axis.
                double lineHorizontialPos;

                var guidelineSet = new GuidelineSet();

                // The guidelines are offset by half the pen thickness so the 1px lines snap to
                // device pixels. Before any GridColor is set the pen is null and 0.5 is used.
                double thickness = m_GridPen == null ? 0.5 : m_GridPen.Thickness / 2.0;

                // For example, ActualWidth 500 with four frequencies gives a spacing of 500 / 5 =
                // 100. Lines are drawn at 100, 200, 300 and 400, with guidelines at 100.5 and so
                // on, leaving one spacing free at each side. With no frequencies, neither loop
                // runs.
                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    guidelineSet.GuidelinesX.Add((lineSpacing * i) + thickness);
                }
                // Guidelines apply to everything drawn until the matching Pop below, so the lines
                // and frequency labels are snapped. The push and the pop must stay paired.
                dc.PushGuidelineSet(guidelineSet);

                //----------------------------------
                // Create Grid of Frequencies
                //----------------------------------

                int j = 1;
                // j counts in step with the guideline loop's i, so line j is drawn exactly on
                // guideline j.
                foreach (Frequency val in GridFrequencies)
                {
                    lineHorizontialPos = lineSpacing * j;

                    // Draw Vertical Lines.
                    dc.DrawLine(m_GridPen, new Point(lineHorizontialPos, 0), new Point(lineHorizontialPos, ActualHeight));

                    // Values under 1000 use the "0" format, which rounds to a whole number, so
                    // 125.4 shows as "125". Values of 1000 and above are divided by 1000 and use
                    // "0k", so 16000 shows as "16k". The labels are always white, whatever
                    // GridColor is.
                    if (ShowScale)
                    {
                        //----------------------------------
                        // Create Scale Points
                        //----------------------------------

                        
                        if (val.Value < 1000)
                            formatedText = new FormattedText(
                                val.Value.ToString("0"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                s_textHeight,
                                Brushes.White);
                        else
                            formatedText = new FormattedText(
                                (val.Value / 1000).ToString("0k"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                s_textHeight,
                                Brushes.White);

                        // Right alignment makes x the text's right end, 4 units left of the line.
                        // The label is drawn once at the top edge and once with its top
                        // s_textHeight above the bottom edge.
                        formatedText.TextAlignment = TextAlignment.Right;
                        dc.DrawText(formatedText,
                            new Point(lineHorizontialPos - 4, 0));
                        dc.DrawText(formatedText,
                            new Point(lineHorizontialPos - 4, ActualHeight - s_textHeight));
                    }

                    // j is incremented after drawing, so the line and its labels share one
                    // position.
                    j++;
                }
               
                // Removes the guideline set before the side labels, so those labels are not
                // snapped to it.
                dc.Pop();

                //----------------------------------
                // Create Grid of Amounts
                //----------------------------------
                
                if (ShowScale)
                {
                    // offset is half the text height, 5. It serves as the space above the first
                    // label and below the last.
                    double offset = s_textHeight/2;
                    double offsetTextVertPos = offset;

                    // For example, ActualHeight 220 with five scales gives (220 - 10 - 10) / 4 =
                    // 50, so the label tops fall at 5, 55, 105, 155 and 205, and the last label
                    // ends 5 units above the bottom. With one scale only y = 5 is used, and with
                    // none nothing is drawn.
                    if (GridScales.Count > 1)
                        lineSpacing = (ActualHeight - s_textHeight - 2 * offset)
                          / (GridScales.Count - 1);
                    else
                        lineSpacing = ActualHeight - s_textHeight - 2 * offset;

                    // Scale.Value is drawn as the string it already is; this control applies no
                    // number formatting to it.
                    foreach (Scale scale in GridScales)
                    {
                        // Print Strings for amounts
                        formatedText = new FormattedText(
                            scale.Value,
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            s_textHeight,
                            Brushes.White);
                        // Each string is drawn twice from the same object: right-aligned to end 2
                        // units from the right edge, then left-aligned to start 2 units from the
                        // left edge.
                        formatedText.TextAlignment = TextAlignment.Right;
                        dc.DrawText(formatedText,
                                    new Point(ActualWidth-2, offsetTextVertPos));
                        formatedText.TextAlignment = TextAlignment.Left;
                        dc.DrawText(formatedText,
                            new Point(2, offsetTextVertPos));

                        // Labels are stacked top to bottom in list order, so the first scale is
                        // the topmost.
                        offsetTextVertPos += lineSpacing;
                    }
                }
            }
        }
    }
}
