/*
 * Draws a frequency grid in which the GridFrequencies entries are spread evenly across the width
 * as vertical lines snapped to device pixels. With ShowScale set, each line gets a rounded
 * frequency label at top and bottom, and the GridScales strings are stacked down both side edges.
 * GridVariableFrequency writes straight into the first Frequency in the list and forces a redraw,
 * so that entry follows the property. The grid pen is rebuilt at 70% opacity whenever GridColor
 * changes, while all text is drawn in white.
 */
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for GridDisplay.xaml
    /// </summary>
    internal partial class TreeNodeTableEditorSerializer : UserControl
    {
        private static readonly double s_textHeight = 10;

        public TreeNodeTableEditorSerializer()
        {
            InitializeComponent();
            // Both lists are created per instance because neither property registers a default;
            // GridFrequencies can later be replaced through its setter, while GridScales can only
            // be filled in place.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(TreeNodeTableEditorSerializer),
            new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// The callback runs only on a change, so the 1000.0 default is never written into the
        /// list, and it does nothing while GridFrequencies is empty.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(TreeNodeTableEditorSerializer),
            new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(TreeNodeTableEditorSerializer));

        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register("GridScales", typeof(List<Scale>), typeof(TreeNodeTableEditorSerializer));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(TreeNodeTableEditorSerializer), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(TreeNodeTableEditorSerializer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private Pen m_gridPen;

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TreeNodeTableEditorSerializer)source).UpdateGridPen((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TreeNodeTableEditorSerializer control = (TreeNodeTableEditorSerializer)source;
            if (control.GridFrequencies.Count >= 1)
            {
                // This assignment compiles only because Frequency is a reference type, so any
                // other holder of that object sees the new value; the list itself does not change,
                // which is why InvalidateVisual is called to redraw.
                control.GridFrequencies[0].Value = (double)e.NewValue;
                control.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        public List<Scale> GridScales
        {
            get { return (List<Scale>)GetValue(GridScalesProperty); }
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

        private void UpdateGridPen(Brush brush)
        {
            // Cloning gives an unfrozen copy, so setting the opacity neither alters the caller's
            // brush nor fails on a frozen one such as those from Brushes; freezing the pen
            // afterwards fixes both pen and brush.
            Brush b = brush.Clone();
            b.Opacity = 0.7;
            m_gridPen = new Pen(b, 1);
            m_gridPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                FormattedText text;
                int i;
                double width;
                double height;

                // N frequencies split the width into N + 1 equal columns, so an ActualWidth of 300
                // with two frequencies puts lines at 100 and 200; an empty list draws no lines.
                width = ActualWidth / (GridFrequencies.Count + 1);

                GuidelineSet gs = new GuidelineSet();

                //We want a full pixel with no aliasing
                double offset = (m_gridPen == null) ? 1 : m_gridPen.Thickness / 2;

                // Guidelines at each line position plus half the pen thickness (0.5 for the 1-unit
                // pen, or 1 while no pen exists yet) snap the lines to whole device pixels, so
                // they are not smeared across two pixels.
                for (i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    gs.GuidelinesX.Add((width * i) + offset);
                }

                drawingContext.PushGuidelineSet(gs);

                i = 1;
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                foreach (Frequency frequency in GridFrequencies)
                {
                    drawingContext.DrawLine(m_gridPen, new Point(width * i, 0), new Point(width * i, ActualHeight));
                    if (ShowScale)
                    {
                        // Labels are rounded to whole numbers, with values from 1000 up shown in
                        // thousands, so 440.4 reads "440" and 4000 reads "4k".
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(frequency.Value.ToString("0"),
                                System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, 
                                new Typeface("Arial"), 
                                s_textHeight, 
                                Brushes.White,
                                pixelsPerDip);
                        }
                        else
                        {
                            text = new FormattedText((frequency.Value / 1000).ToString("0k"),
                                System.Globalization.CultureInfo.InvariantCulture, 
                                FlowDirection.LeftToRight, 
                                new Typeface("Arial"), 
                                s_textHeight, 
                                Brushes.White,
                                pixelsPerDip);
                        }
                        text.TextAlignment = TextAlignment.Right;
                        // Right alignment makes the point the label's right edge, so each label
                        // ends 4 units left of its line, once at the top and once s_textHeight
                        // above the bottom.
                        drawingContext.DrawText(text, new Point((width * i) - 4, 0));
                        drawingContext.DrawText(text, new Point((width * i) - 4, ActualHeight - s_textHeight));
                    }
                    i++;
                }

                // Popping the guideline set here keeps pixel snapping limited to the frequency
                // lines and their labels.
                drawingContext.Pop();

                if (ShowScale)
                {
                    double yCurr = s_textHeight / 2;
                    double yCurrFinal = yCurr;
                    if (GridScales.Count > 1)
                    {
                        // Scale labels run from half a text height below the top to 15 units above
                        // the bottom. With ActualHeight 220 and five scales, the step is (220 - 10
                        // - 10) / 4 = 50, which places labels at 5, 55, 105, 155 and 205. With a
                        // single scale only the first position is used.
                        width = (ActualHeight - s_textHeight - (2 * yCurr)) / (GridScales.Count - 1);
                    }
                    else
                    {
                        width = ActualHeight - s_textHeight - (2 * yCurr);
                    }
                    foreach (Scale scale in GridScales)
                    {
                        text = new FormattedText(scale.Value,
                            System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight, 
                            new Typeface("Arial"), 
                            s_textHeight, 
                            Brushes.White,
                            pixelsPerDip);
                        text.TextAlignment = TextAlignment.Right;
                        // Each scale string is drawn twice: right-aligned to end 2 units inside
                        // the right edge, and left-aligned to start 2 units inside the left edge.
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, yCurrFinal));
                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, yCurrFinal));
                        yCurrFinal += width;
                    }
                }
            }
        }
    }
}
