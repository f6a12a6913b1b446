/*
 * Draws an optional grid overlay as a WPF control: evenly spaced vertical lines, each labelled
 * with a frequency, plus a column of scale labels at both side edges. Dependency properties hold
 * the grid brush, the frequency and scale lists and two show flags. Changing the brush rebuilds a
 * frozen pen, and changing GridVariableFrequency writes into the first frequency entry; both then
 * redraw. OnRender reads the current lists on every pass, but edits to the lists themselves do not
 * trigger a redraw.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for MemoryAttributePaneSite.xaml
    /// </summary>
    internal partial class MemoryAttributePaneSite : UserControl
    {
        #region Data.

        /// <summary>
        /// The change callback does not run for the Transparent default, so m_gridPen stays null
        /// until a brush is actually assigned.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register(
                "GridColor",
                typeof(Brush),
                typeof(MemoryAttributePaneSite),
                new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// Mirrors its value into GridFrequencies[0], so the first entry is the one callers can
        /// move through binding.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register(
                "GridVariableFrequency",
                typeof(double),
                typeof(MemoryAttributePaneSite),
                new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        /// <summary>
        /// There is no default here; each instance gets its own list in the constructor, so
        /// instances never share one list object.
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(
                "GridFrequencies",
                typeof(List<Frequency>),
                typeof(MemoryAttributePaneSite));

        /// <summary>
        /// Exposed through a getter-only wrapper; callers fill the list that the constructor
        /// creates.
        /// </summary>
        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register(
                "GridScales",
                typeof(List<Scale>),
                typeof(MemoryAttributePaneSite));

        /// <summary>
        /// AffectsRender makes toggling this repaint the control without an explicit
        /// InvalidateVisual.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(
                "ShowGrid",
                typeof(bool),
                typeof(MemoryAttributePaneSite),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register(
                "ShowScale",
                typeof(bool),
                typeof(MemoryAttributePaneSite),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Built by UpdateGridPen from GridColor and frozen; it stays null until GridColor changes.
        /// </summary>
        private Pen m_gridPen = null;

        /// <summary>
        /// Serves as both the label font size and the vertical space reserved for one label row.
        /// </summary>
        private static readonly double s_textHeight = 10.0;

        #endregion

        #region Construction.

        public MemoryAttributePaneSite()
        {
            InitializeComponent();

            // Replaces the metadata defaults with per-instance lists before any binding or
            // rendering reads them.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        #endregion

        #region Properties.

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MemoryAttributePaneSite control = (MemoryAttributePaneSite)source;

            // The pen is rebuilt before invalidation so that the next OnRender strokes with the
            // new brush.
            control.UpdateGridPen((Brush)e.NewValue);
            control.InvalidateVisual();
        }

        public Brush GridColor
        {
            get
            {
                return (Brush)GetValue(GridColorProperty);
            }
            set
            {
                SetValue(GridColorProperty, value);
            }
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MemoryAttributePaneSite control = (MemoryAttributePaneSite)source;

            // With an empty list the new value stays only in the property; entries added later do
            // not receive it.
            if (control.GridFrequencies.Count >= 1)
            {
                control.GridFrequencies[0].Value = (double)e.NewValue;

                control.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get
            {
                return (double)GetValue(GridVariableFrequencysProperty);
            }
            set
            {
                SetValue(GridVariableFrequencysProperty, value);
            }
        }

        public List<Frequency> GridFrequencies
        {
            get
            {
                return (List<Frequency>)GetValue(GridFrequenciesProperty);
            }
            set
            {
                SetValue(GridFrequenciesProperty, value);
            }
        }

        public List<Scale> GridScales
        {
            get
            {
                return (List<Scale>)GetValue(GridScalesProperty);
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

        #endregion

        #region Logic.

        /// <summary>
        /// Clones the brush so that the opacity change does not touch the caller's brush, which may
        /// be shared or frozen. Freezing the finished pen makes it immutable for rendering.
        /// </summary>
        private void UpdateGridPen(Brush gridColor)
        {
            Brush penBrush = gridColor.Clone();
            penBrush.Opacity = 0.7;
            m_gridPen = new Pen(penBrush, 1.0);
            m_gridPen.Freeze();
        }

        #endregion

        #region Rendering.

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                FormattedText formattedText;

                ////
                // Vertical lines + frequencies.
                ////

                double deltaX = ActualWidth / (GridFrequencies.Count + 1);
                // deltaX splits the width into Count+1 equal gaps, so a width of 400 with three
                // frequencies puts lines at 100, 200 and 300 and leaves no line on either edge.
                GuidelineSet guidelines = new GuidelineSet();
                // Guidelines sit half the pen thickness to the right of each line so a 1-pixel
                // line lands on a single device pixel instead of blurring across two; with no pen
                // yet, 0.5 is used.
                double correctionY = m_gridPen == null ? 0.5 : m_gridPen.Thickness / 2.0;

                // Adds one guideline per line, using the same i-th position that the drawing loop
                // below uses.
                for (int i = 1; i < GridFrequencies.Count + 1; ++i)
                {
                    //Add guideline to ensure pixel-perfect rendering
                    guidelines.GuidelinesX.Add(deltaX * i + correctionY);
                }

                // The guidelines apply only until the matching Pop, so the side-scale labels below
                // are not snapped.
                drawingContext.PushGuidelineSet(guidelines);

                {
                    int counter = 1;
                    foreach (Frequency frequency in GridFrequencies)
                    {
                        // Each line spans the full control height at the same x as its guideline.
                        drawingContext.DrawLine(m_gridPen, new Point(deltaX * counter, 0.0), new Point(deltaX * counter, ActualHeight));

                        if (ShowScale)
                        {
                            // Values under 1000 print as whole numbers; larger values are divided
                            // by 1000 and suffixed, so 12000 prints as "12k".
                            if (frequency.Value < 1000.0)
                            {
                                formattedText = new FormattedText(
                                    frequency.Value.ToString("0"),
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface("Arial"),
                                    s_textHeight,
                                    Brushes.White);
                            }
                            else
                            {
                                formattedText = new FormattedText(
                                    (frequency.Value / 1000.0).ToString("0k"),
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface("Arial"),
                                    s_textHeight,
                                    Brushes.White);
                            }

                            // With right alignment the draw origin is the text's right edge, so
                            // the label ends 4 units left of its line.
                            formattedText.TextAlignment = TextAlignment.Right;
                            drawingContext.DrawText(formattedText, new Point(deltaX * counter - 4.0, 0.0));
                            // Repeats the same label at the bottom, one text height above the
                            // lower edge.
                            drawingContext.DrawText(formattedText, new Point(deltaX * counter - 4.0, ActualHeight - s_textHeight));
                        }

                        ++counter;
                    }
                }
                drawingContext.Pop();

                ////
                // Vertical scale.
                ////

                {
                    if (ShowScale)
                    {
                        // The first scale label sits half a text height below the top; the
                        // remaining labels spread down to leave the same margin at the bottom.
                        double deltaY = s_textHeight / 2.0;
                        double currentY = deltaY;

                        if (GridScales.Count > 1)
                        {
                            // This reads the old deltaY of 5 before overwriting it. For a height
                            // of 205 with five scales, (205 - 10 - 10) / 4 = 46.25, placing labels
                            // at 5, 51.25, 97.5, 143.75 and 190.
                            deltaY = (ActualHeight - s_textHeight - 2.0 * deltaY) / (GridScales.Count - 1);
                        }
                        else
                        {
                            // With one scale (or none) the step is never used, because at most one
                            // label is drawn at the top offset.
                            deltaY = ActualHeight - s_textHeight - 2.0 * deltaY;
                        }

                        foreach (Scale scale in GridScales)
                        {
                            formattedText = new FormattedText(
                                scale.Value,
                                System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Arial"),
                                s_textHeight,
                                Brushes.White);

                            formattedText.TextAlignment = TextAlignment.Right;
                            // The same FormattedText is reused: right-aligned it ends 2 units
                            // inside the right edge, and left-aligned it starts 2 units inside the
                            // left edge.
                            drawingContext.DrawText(formattedText, new Point(ActualWidth - 2.0, currentY));

                            formattedText.TextAlignment = TextAlignment.Left;
                            drawingContext.DrawText(formattedText, new Point(2.0, currentY));

                            // Moves to the next row; the last label's top lands one text height
                            // plus the margin above the bottom.
                            currentY += deltaY;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
