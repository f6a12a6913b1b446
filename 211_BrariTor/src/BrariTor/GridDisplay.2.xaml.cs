/*
 * Draws a grid over the control: one vertical line per entry in GridFrequencies, spaced evenly
 * across the full width and snapped to device pixels. When ShowScale is on, it adds white
 * frequency labels at the top and bottom of each line and writes the GridScales strings down both
 * side edges. Setting GridColor builds a frozen pen at 70% opacity and forces a redraw, while
 * ShowGrid and ShowScale redraw through AffectsRender. GridVariableFrequency writes into the first
 * frequency in the list, so it has an effect only once that list has items.
 */
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace BrariTor
{
    /// <summary>
    /// Логика взаимодействия для GridDisplay.xaml
    /// </summary>
    internal partial class TreeNodeInfoSymbolSite : UserControl
    {
        public TreeNodeInfoSymbolSite()
        {
            InitializeComponent();
            // Both lists are created per instance because the properties are registered without
            // defaults. GridScales has no setter, so callers fill that list in place.
            this.SetValue(GridFrequenciesProperty, new List<Frequency>());
            this.SetValue(GridScalesProperty, new List<Scale>());
        }

        /// <summary>
        /// Serves both as the font size of every label and as the height reserved for one row of
        /// text when labels are placed.
        /// </summary>
        private static readonly double s_textHeight = 10;

        public static readonly DependencyProperty GridColorProperty =
           DependencyProperty.Register(nameof(GridColor), typeof(Brush), typeof(TreeNodeInfoSymbolSite),
         new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));
        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register(nameof(GridVariableFrequency), typeof(double), typeof(TreeNodeInfoSymbolSite),
                new PropertyMetadata(1000d, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty =
        DependencyProperty.Register(nameof(GridFrequencies), typeof(List<Frequency>), typeof(TreeNodeInfoSymbolSite));

        public static readonly DependencyProperty GridScalesProperty =
        DependencyProperty.Register(nameof(GridScales), typeof(List<Scale>), typeof(TreeNodeInfoSymbolSite));

        public static readonly DependencyProperty ShowGridProperty =
         DependencyProperty.Register(nameof(ShowGrid), typeof(bool), typeof(TreeNodeInfoSymbolSite),
             new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
        DependencyProperty.Register(nameof(ShowScale), typeof(bool), typeof(TreeNodeInfoSymbolSite),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));


        Pen basePen;
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TreeNodeInfoSymbolSite grid = (TreeNodeInfoSymbolSite)source;
            // The callback runs only on a change, so basePen stays null until GridColor first
            // moves away from its transparent default.
            grid.RebuildPath((Brush)e.NewValue);
            grid.InvalidateVisual();
        }

        public Brush GridColor { get => (Brush)GetValue(GridColorProperty); set => SetValue(GridColorProperty, value); }
        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            TreeNodeInfoSymbolSite grid = (TreeNodeInfoSymbolSite)source;
            // The new value is copied into the first list entry only when one exists. A value set
            // while the list is empty is dropped, and the default of 1000 is never written because
            // the callback runs only on a change.
            if (grid.GridFrequencies.Count >= 1)
            {
                grid.GridFrequencies[0].Value = (double)e.NewValue;
                grid.InvalidateVisual();
            }
        }
        public double GridVariableFrequency { get => (double)GetValue(GridVariableFrequencysProperty); set => SetValue(GridVariableFrequencysProperty, value); }
        public List<Frequency> GridFrequencies { get { return (List<Frequency>)GetValue(GridFrequenciesProperty); } set { SetValue(GridFrequenciesProperty, value); } }
        public List<Scale> GridScales { get { return (List<Scale>)GetValue(GridScalesProperty); } }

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
        private void RebuildPath(Brush brush)
        {
            // The brush is cloned before its opacity is lowered, so the caller's brush is left
            // untouched. A frozen brush, such as one from Brushes, would throw if it were changed
            // directly.
            Brush newBrush = brush.Clone();
            newBrush.Opacity = 0.7;
            basePen = new Pen(newBrush, 1);
            basePen.Freeze();
        }

        #region Overrides
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                //  figure horizontal spacing
                double delta = ActualWidth / (GridFrequencies.Count + 1);

                //  setup guidelines
                GuidelineSet guidelines = new GuidelineSet();

                // Each guideline is offset by half the pen thickness: 0.5 for the 1-unit pen, or 1
                // while no pen exists yet. This snaps each line to whole device pixels so it
                // renders sharp instead of spreading across two pixels.
                double penAdjust = (basePen == null) ? 1 : basePen.Thickness / 2;
                //  instantiate and set guideline set

                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    guidelines.GuidelinesX.Add(delta * i + penAdjust);
                }
                // This push must be matched by the Pop below. The Pop comes before the scale
                // labels, so only the vertical lines and frequency labels are snapped.
                drawingContext.PushGuidelineSet(guidelines);

                int i1 = 1;
                double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                foreach (Frequency frequency in GridFrequencies)
                {
                    //  draw vertical line
                    drawingContext.DrawLine(basePen, new Point(delta * i1, 0), new Point(delta * i1, ActualHeight));
                    if (ShowScale)
                    {
                        FormattedText text;
                        // Values under 1000 are rounded to whole numbers, and larger ones are
                        // shown in thousands, so 16000 becomes "16k". Labels are always white,
                        // whatever GridColor is.
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(frequency.Value.ToString("0"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                        new Typeface("Arial"), s_textHeight, Brushes.White, dpi);
                        }
                        else
                        {
                            text = new FormattedText((frequency.Value / 1000).ToString("0k"), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                        new Typeface("Arial"), s_textHeight, Brushes.White, dpi);
                        }
                        text.TextAlignment = TextAlignment.Right;
                        // The right-aligned text ends 4 units left of its line. It is drawn once
                        // at the top edge and once one text height above the bottom.
                        drawingContext.DrawText(text, new Point(delta * i1 - 4, 0));
                        drawingContext.DrawText(text, new Point(delta * i1 - 4, ActualHeight - s_textHeight));
                    }
                    i1++;
                }
                drawingContext.Pop();
                if (ShowScale)
                {

                    double margin = s_textHeight / 2;
                    double startPos = margin;
                    // Labels are spread over the height minus two half-row margins and one row. A
                    // height of 220 with 5 scales gives a delta of 50 and label tops at 5, 55,
                    // 105, 155 and 205. A single label sits at the top margin, and an empty list
                    // draws nothing.
                    if (GridScales.Count > 1)
                    {
                        delta = (ActualHeight - s_textHeight - 2 * margin) / (GridScales.Count - 1);
                    }
                    else
                    {
                        delta = ActualHeight - s_textHeight - 2 * margin;
                    }
                    foreach (Scale scale in GridScales)
                    {
                        FormattedText text = new FormattedText(scale.Value, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                        new Typeface("Arial"), s_textHeight, Brushes.White, dpi);
                        text.TextAlignment = TextAlignment.Right;
                        // Each string is drawn twice: once ending 2 units from the right edge and
                        // once starting 2 units from the left, with the alignment switched between
                        // the two calls.
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, startPos));
                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, startPos));
                        startPos += delta;
                    }
                }
            }
        }
        #endregion
    }
}
