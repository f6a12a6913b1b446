/*
 * Draws a pixel-snapped grid of evenly spaced vertical lines, one per GridFrequencies entry, with
 * optional white labels: frequency values along the top and bottom, and GridScales text down both
 * sides. Assigning GridColor rebuilds the semi-transparent pen and requests a redraw.
 * GridVariableFrequency writes straight into the first frequency entry and redraws. ShowGrid and
 * ShowScale trigger a redraw through AffectsRender, while changes made inside the lists appear
 * only on the next render.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    internal partial class DeviceDatabaseEditor : UserControl
    {

        public DeviceDatabaseEditor()
        {
            InitializeComponent();
            // Each instance gets its own lists, because a list given as a metadata default would
            // be one object shared by every control of this type.
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        /// <summary>
        /// Used both as the label font size and as the vertical room kept for one row of labels.
        /// </summary>
        private static readonly double s_textHeight = 10;

        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(nameof(GridColor), typeof(Brush), typeof(DeviceDatabaseEditor), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// The default is 1000. The callback doesn't run for the default, so the first entry keeps
        /// its own value until this property changes.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register(nameof(GridVariableFrequency), typeof(double), typeof(DeviceDatabaseEditor), new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(nameof(GridFrequencies), typeof(List<Frequency>), typeof(DeviceDatabaseEditor));

        public static readonly DependencyProperty GridScalesProperty = DependencyProperty.Register(nameof(GridScales), typeof(List<Scale>), typeof(DeviceDatabaseEditor));

        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(nameof(ShowGrid), typeof(bool), typeof(DeviceDatabaseEditor), new FrameworkPropertyMetadata(true,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(nameof(ShowScale), typeof(bool), typeof(DeviceDatabaseEditor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((DeviceDatabaseEditor)source).InsertXmlFile((Brush)e.NewValue);
            ((DeviceDatabaseEditor)source).InvalidateVisual();
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DeviceDatabaseEditor dataExtractor = (DeviceDatabaseEditor)source;

            // When the list is empty the change is ignored; otherwise the first entry's value is
            // overwritten in place.
            if (dataExtractor.GridFrequencies.Count >= 1)
            {
                dataExtractor.GridFrequencies[0].Value = (double)e.NewValue;
                dataExtractor.InvalidateVisual();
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
            set { SetValue(ShowGridProperty, value);}
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        private Pen _outputID;
        /// <summary>
        /// Clones the brush before setting 70% opacity so the caller's brush, which may be frozen
        /// or shared, stays unchanged. The pen is then frozen at thickness 1.
        /// </summary>
        private void InsertXmlFile(Brush outputID)
        {
            Brush _outputID = outputID.Clone();
            _outputID.Opacity = 0.7;
            this._outputID = new Pen(_outputID, 1.0D);

            this._outputID.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {

                // Vertical

                FormattedText formattedText;
                int port;

                // Spaces the lines evenly with a gap at each side: width 400 with 3 frequencies
                // gives 100, so lines fall at 100, 200 and 300.
                double num0 = ActualWidth / (GridFrequencies.Count + 1);
                GuidelineSet visualBadges = new GuidelineSet();
                // Each guideline sits half a pen width right of its line's x: 0.5 for the 1-pixel
                // pen, or 1 while no pen exists. The set is pushed before the vertical lines and
                // popped before the side labels, so only those lines are snapped to device pixels.
                double inputDMAndPower = _outputID == null ? 1 : _outputID.Thickness / 2;

                for (port = 1; port < (GridFrequencies.Count + 1); port++)
                {
                    visualBadges.GuidelinesX.Add(num0 * port + inputDMAndPower);
                }

                drawingContext.PushGuidelineSet(visualBadges);

                port = 1;
                foreach (Frequency frequency in GridFrequencies)
                {
                    drawingContext.DrawLine(_outputID, new Point(num0 * port, 0), new Point(num0 * port, ActualHeight));

                    if (ShowScale)
                    {

                        // Values under 1000 are rounded to whole numbers; larger ones are shown in
                        // thousands with a k suffix, so 4000 reads "4k".
                        if (frequency.Value < 1000)
                            formattedText = new FormattedText(frequency.Value.ToString("0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        else
                            formattedText = new FormattedText((frequency.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);

                        formattedText.TextAlignment = TextAlignment.Right;

                        // Right-aligned with no width limit, each label ends 4 pixels left of its
                        // line. The second copy's top sits s_textHeight above the bottom edge.
                        drawingContext.DrawText(formattedText, new Point(num0 * port - 4, 0));
                        drawingContext.DrawText(formattedText, new Point(num0 * port - 4, ActualHeight - s_textHeight));
                    }
                    port++;
                }

                drawingContext.Pop();

                // Horizontal

                if (ShowScale)
                {
                    double inputDMAndInfo = s_textHeight / 2;
                    double num1 = inputDMAndInfo;

                    // Spreads label tops from 5 down to ActualHeight - 15: with height 215 and 5
                    // scales, the step is (215 - 20) / 4 = 48.75. A single scale takes the else
                    // branch, which avoids dividing by zero, and is drawn only at the top; an
                    // empty list draws nothing.
                    if (GridScales.Count > 1)
                        num0 = (ActualHeight - s_textHeight - 2 * inputDMAndInfo) / (GridScales.Count - 1);
                    else
                        num0 = (ActualHeight - s_textHeight - 2 * inputDMAndInfo);

                    foreach (Scale scale in GridScales)
                    {
                        formattedText = new FormattedText(scale.Value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        formattedText.TextAlignment = TextAlignment.Right;
                        // The right copy ends 2 pixels inside the right edge, and the left copy
                        // after it starts 2 pixels in.
                        drawingContext.DrawText(formattedText, new Point(ActualWidth - 2, num1));
                        formattedText.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(formattedText, new Point(2, num1));
                        num1 += num0;
                    }
                }
            }
        }
    }
}
