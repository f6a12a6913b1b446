/*
 * Draws an overlay of evenly spaced vertical frequency lines, optional frequency labels at their
 * top and bottom, and optional amplitude labels down both side edges, all in OnRender. Setting
 * GridColor builds the frozen pen the lines use. Setting GridVariableFrequency rewrites the value
 * of the first entry in GridFrequencies. Both of these request a redraw themselves, while ShowGrid
 * and ShowScale redraw through their AffectsRender metadata. The two lists are created empty in
 * the constructor and read on every render, so their contents decide how many lines and labels
 * appear.
 */
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for griddisplay.xaml
    /// </summary>
    internal partial class GridDisplay : UserControl
    {
        public GridDisplay()
        {
            InitializeComponent();
            // GridFrequencies and GridScales are registered without a default, so they start as
            // null. Each instance gets its own empty list here, so the Count reads in OnRender and
            // the first-entry check in the frequency callback work before anything else is
            // assigned.
            SetValue(GridFrequenciesProperty, new List<PRIRORA.DisplayUtils.Frequency>());
            // GridScales has only a getter below, so through this class's own API the list can
            // only be changed in place, not replaced.
            SetValue(GridScalesProperty, new List<PRIRORA.DisplayUtils.Scale>());
        }


        /// <summary>
        /// Font size of every label, also used as the label height when placing the bottom
        /// frequency labels and spacing the amplitude labels.
        /// </summary>
        static readonly double s_textHeight = 10;

        /// <summary>
        /// Defaults to Transparent, and the callback only runs on a change of value, so m_gridPen
        /// stays null until GridColor is set to a different brush.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
                           DependencyProperty.Register("GridColor", typeof(Brush),
                           typeof(GridDisplay), new PropertyMetadata(
               Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// The default of 1000.0 is never pushed into the list; only later changes reach
        /// GridFrequencies[0], through the callback.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
                            DependencyProperty.Register("GridVariableFrequency", typeof(double),
                            typeof(GridDisplay), new PropertyMetadata(
              1000.0, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty =
                            DependencyProperty.Register("GridFrequencies",
                            typeof(List<PRIRORA.DisplayUtils.Frequency>), typeof(GridDisplay));

        public static readonly DependencyProperty GridScalesProperty =
                            DependencyProperty.Register("GridScales", typeof(List<PRIRORA.DisplayUtils.Scale>),
                            typeof(GridDisplay));

        /// <summary>
        /// AffectsRender makes any change redraw the control without an explicit InvalidateVisual,
        /// and BindsTwoWayByDefault lets a plain binding write the value back to its source.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
                            DependencyProperty.Register("ShowGrid", typeof(bool),
                            typeof(GridDisplay), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Off by default, so only the lines are drawn until it is switched on; it redraws and
        /// binds two-way like ShowGrid.
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty =
                    DependencyProperty.Register("ShowScale", typeof(bool),
                    typeof(GridDisplay), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        static void OnGridColorPropertyChanged(DependencyObject source,
                                 DependencyPropertyChangedEventArgs e)
        {
            GridDisplay d = source as GridDisplay;
            // Rebuilds the pen from the new brush; this metadata has no AffectsRender flag, so the
            // explicit InvalidateVisual is what makes the new colour appear.
            d.UpdateGridPen((Brush)e.NewValue);
            d.InvalidateVisual();
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        static void OnGridVariableFrequencysPropertyChanged(DependencyObject source,
                                     DependencyPropertyChangedEventArgs e)
        {
            GridDisplay d = source as GridDisplay;
            // An empty list has no entry to update, so the new value is dropped and no redraw is
            // requested.
            if (d.GridFrequencies.Count >= 1)
            {
                // Assigning through the indexer compiles only because Frequency is a reference
                // type: the object in the list is changed in place and the list itself is not
                // replaced, so no property change is raised for GridFrequencies.
                d.GridFrequencies[0].Value = (double)e.NewValue;
                d.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        public List<PRIRORA.DisplayUtils.Frequency> GridFrequencies
        {
            get { return (List<PRIRORA.DisplayUtils.Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        public List<PRIRORA.DisplayUtils.Scale> GridScales
        {
            get { return (List<PRIRORA.DisplayUtils.Scale>)GetValue(GridScalesProperty); }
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

        /// <summary>
        /// Null until GridColor first changes; OnRender passes it to DrawLine as it is and falls
        /// back to a half-width of 0.5 for the guidelines.
        /// </summary>
        Pen m_gridPen = null;

        void UpdateGridPen(Brush brush)
        {
            // Brushes such as Brushes.Transparent are frozen and would throw on an Opacity change,
            // so the opacity is set on an unfrozen copy and the caller's brush is left untouched.
            Brush penBrush = brush.Clone();
            penBrush.Opacity = 0.7;
            m_gridPen = new Pen(penBrush, 1f);
            // Once frozen, the pen cannot be changed and needs no change tracking while it is
            // reused on every render.
            m_gridPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ShowGrid == true)
            {
                FormattedText outText;
                // Divides the width into Count+1 equal gaps so the lines sit between the edges,
                // never on them: a width of 400 with 3 frequencies gives x = 100 and lines at 100,
                // 200 and 300.
                double x = ActualWidth / (GridFrequencies.Count + 1);

                GuidelineSet guidelines = new GuidelineSet();
                // Guidelines at each line position, shifted by half the pen width, snap the thin
                // lines to device pixels so they stay sharp; with the 1-wide pen the shift is 0.5.
                double halfPenWidth = m_gridPen == null ? 0.5 : m_gridPen.Thickness / 2;
                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    guidelines.GuidelinesX.Add(x * i + halfPenWidth);
                }
                // Must be matched by the Pop after the loop; the amplitude labels are drawn after
                // that Pop and so fall outside these guidelines.
                drawingContext.PushGuidelineSet(guidelines);

                int i2 = 1;
                // FormattedText needs the DPI scale to lay out its glyphs for the monitor the
                // control is on.
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                foreach (PRIRORA.DisplayUtils.Frequency freq in GridFrequencies)
                {
                    drawingContext.DrawLine(m_gridPen, new Point(x * i2, 0), new Point(x * i2, ActualHeight));

                    if (ShowScale == true)
                    {
                        // Values below 1000 print as whole numbers (440.4 gives 440); larger ones
                        // are divided by 1000 and get a k suffix (12000 gives 12k).
                        if (freq.Value < 1000)
                        {
                            outText = new FormattedText(freq.Value.ToString("0"),
                                                CultureInfo.InvariantCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                s_textHeight,
                                                Brushes.White, pixelsPerDip
                                                );
                        }
                        else
                        {
                            outText = new FormattedText((freq.Value / 1000).ToString("0k"),
                                                CultureInfo.InvariantCulture,
                                                FlowDirection.LeftToRight,
                                                new Typeface("Arial"),
                                                s_textHeight,
                                                Brushes.White, pixelsPerDip
                                                );
                        }

                        // With right alignment the origin is the text's right edge, so each label
                        // ends 4 pixels left of its line; it is drawn once at the top and once
                        // s_textHeight above the bottom.
                        outText.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(outText, new Point(x * i2 - 4, 0));
                        drawingContext.DrawText(outText, new Point(x * i2 - 4, ActualHeight - s_textHeight));
                    }

                    // Kept in step with the foreach so each line and its labels land on the
                    // guideline with the same index, 1 to Count.
                    i2++;
                }

                drawingContext.Pop();

                if (ShowScale == true)
                {
                    double halfTextHeight = s_textHeight / 2;
                    double y = halfTextHeight;

                    double dY;

                    // Spreads the labels from y = 5 down to ActualHeight - 15. For a control 220
                    // high with 5 scales, dY = (220 - 10 - 10) / 4 = 50, which gives tops at 5,
                    // 55, 105, 155 and 205. With one scale the step is never used, because only
                    // one label is drawn, at y = 5.
                    if (GridScales.Count > 1)
                    {
                        dY = (ActualHeight - s_textHeight - 2 * halfTextHeight) / (GridScales.Count - 1);
                    }
                    else
                    {
                        dY = ActualHeight - s_textHeight - 2 * halfTextHeight;
                    }

                    foreach (PRIRORA.DisplayUtils.Scale ampl in GridScales)
                    {
                        outText = new FormattedText(ampl.Value,
                                                    CultureInfo.InvariantCulture,
                                                    FlowDirection.LeftToRight,
                                                    new Typeface("Arial"),
                                                    s_textHeight,
                                                    Brushes.White, pixelsPerDip
                                                    );

                        // Each amplitude label is drawn twice from the same FormattedText:
                        // right-aligned against the right edge, then, after switching alignment,
                        // left-aligned at the left edge, both 2 pixels in.
                        outText.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(outText, new Point(ActualWidth - 2, y));
                        outText.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(outText, new Point(2, y));
                        y += dY;
                    }
                }
            }
        }
    }
}
