/*
 * Draws a grid of evenly spaced vertical lines, one per entry in GridFrequencies, with optional
 * white frequency labels at the top and bottom and optional white labels from GridScales spread
 * down both edges. GridColor is turned into one semi-transparent frozen pen for the lines.
 * GridVariableFrequency writes straight into the first frequency entry, so that entry follows the
 * bound value. Changes to GridColor, GridVariableFrequency, ShowGrid and ShowScale trigger a
 * redraw, but editing the lists themselves does not.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for GridDisplay.xaml
    /// </summary>
    internal partial class GroupProviderConditionSet
    {
        /// <summary>
        /// Each instance gets its own empty lists, since neither property registers a default.
        /// </summary>
        public GroupProviderConditionSet()
        {
            InitializeComponent();
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        /// <summary>
        /// Used both as the label font size and as the vertical space reserved for one row of
        /// labels.
        /// </summary>
        private static readonly double s_textHeight = 10;

        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            nameof(GridColor), typeof(Brush), typeof(GroupProviderConditionSet), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        /// Default 1000. The callback does not run for the default, so the first frequency is only
        /// overwritten once the value changes.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register(
            nameof(GridVariableFrequency), typeof(double),
            typeof(GroupProviderConditionSet), new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register(nameof(GridFrequencies), typeof(List<Frequency>), typeof(GroupProviderConditionSet));

        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register(nameof(GridScales), typeof(List<Scale>), typeof(GroupProviderConditionSet));

        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            nameof(ShowGrid), typeof(bool),
            typeof(GroupProviderConditionSet), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
            nameof(ShowScale), typeof(bool),
            typeof(GroupProviderConditionSet), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// InvalidateVisual is called here because the metadata does not mark GridColor as
        /// affecting render.
        /// </summary>
        static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            GroupProviderConditionSet dialog = (GroupProviderConditionSet)source;
            dialog.AttachDialog((Brush)e.NewValue);
            dialog.InvalidateVisual();
        }

        public Brush GridColor
        {
            get => (Brush)GetValue(GridColorProperty);

            set => SetValue(GridColorProperty, value);
        }

        /// <summary>
        /// Only the first entry is updated, and only when the list has at least one entry. With an
        /// empty list the new value stays on the property but is not drawn.
        /// </summary>
        static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            GroupProviderConditionSet dialog = (GroupProviderConditionSet)source;
            if (dialog.GridFrequencies.Count >= 1)
            {
                dialog.GridFrequencies[0].Value = (double)e.NewValue;
                dialog.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get => (double)GetValue(GridVariableFrequencysProperty);
            set => SetValue(GridVariableFrequencysProperty, value);
        }

        public List<Frequency> GridFrequencies
        {
            get => (List<Frequency>)GetValue(GridFrequenciesProperty);
            set => SetValue(GridFrequenciesProperty, value);
        }

        public List<Scale> GridScales => (List<Scale>)GetValue(GridScalesProperty);

        public bool ShowGrid
        {
            get => (bool)GetValue(ShowGridProperty);
            set => SetValue(ShowGridProperty, value);
        }

        public bool ShowScale
        {
            get => (bool)GetValue(ShowScaleProperty);
            set => SetValue(ShowScaleProperty, value);
        }

        Pen wrapperLength;
        /// <summary>
        /// Clones the brush so that lowering its opacity to 0.7 neither changes the caller's brush
        /// nor fails on a frozen brush such as Brushes.White. It then freezes a 1-pixel pen built
        /// from the copy.
        /// </summary>
        void AttachDialog(Brush wrapperLength)
        {
            Brush wrapperLengthOpaque = wrapperLength.Clone();
            wrapperLengthOpaque.Opacity = 0.7;
            this.wrapperLength = new Pen(wrapperLengthOpaque, 1);
            this.wrapperLength.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ShowGrid)
            {
                //draw vertical lines for frequency on bottom
                FormattedText text;
                // Count + 1 gaps spread the lines evenly without touching either edge. Width 300
                // with five frequencies gives a step of 50 and lines at 50 through 250.
                double step = ActualWidth / (GridFrequencies.Count + 1);

                // set lines not so transparent
                //http://msdn.microsoft.com/en-us/library/aa970683.aspx#misalignedlines
                var guidelines = new GuidelineSet();
                // Guidelines at each line's x plus half the pen thickness snap the lines to device
                // pixels so they render sharply. The offset is 0.5 for the 1-pixel pen and 1
                // before any pen exists. The set stays active until the matching Pop below.
                double pixelOffset = wrapperLength == null ? 1 : wrapperLength.Thickness / 2;
                for (int index = 1; index < GridFrequencies.Count + 1; index++)
                    guidelines.GuidelinesX.Add(step * index + pixelOffset);
                drawingContext.PushGuidelineSet(guidelines);

                //draw vertical lines
                for (int index = 1; index < GridFrequencies.Count + 1; index++)
                {
                    //draw lines
                    drawingContext.DrawLine(wrapperLength, new Point(step * index, 0), new Point(step * index, ActualHeight));

                    //display frequency when we have to, otherwise continue
                    if (ShowScale)
                    {
                        //write text to display
                        if (GridFrequencies[index - 1].Value < 1000)
                        {
                            // index is 1-based here, so index - 1 picks the matching entry. Values
                            // under 1000 are rounded to whole numbers, so 125.4 shows as 125.
                            // Larger values are shown in thousands, so 2000 becomes 2k.
                            text = new FormattedText(GridFrequencies[index - 1].Value.ToString("0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        else
                        {
                            text = new FormattedText((GridFrequencies[index - 1].Value / 1000).ToString("0k"), CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        // Labels are white whatever GridColor is. Right-aligned, they end 4 units
                        // left of the line, once at the top edge and once one text height above
                        // the bottom.
                        text.TextAlignment = TextAlignment.Right;

                        //upper text
                        drawingContext.DrawText(text, new Point(step * index - 4, 0));

                        //lower text
                        drawingContext.DrawText(text, new Point(step * index - 4, ActualHeight - s_textHeight));
                    }
                }
                // Popping here ends pixel snapping before the scale labels are drawn and keeps the
                // push and pop balanced.
                drawingContext.Pop();

                //draw horizontal text for dB
                if (ShowScale)
                {
                    //get positions where horizontal values have to be displayed
                    double max = ActualHeight - s_textHeight - s_textHeight / 2;
                    // Labels run from half a text height below the top to one and a half text
                    // heights above the bottom, which leaves room for the bottom frequency row. A
                    // height of 215 gives min 5 and max 200.
                    double min = s_textHeight / 2;

                    //draw horizontal values
                    double y = min;
                    // With zero or one scale there is nothing to divide by, so the step is the
                    // whole span and a single label is drawn at min. Five scales at height 215
                    // land at 5, 53.75, 102.5, 151.25 and 200.
                    if (GridScales.Count <= 1)
                    {
                        step = max - min;
                    }
                    else
                    {
                        step = (max - min) / (GridScales.Count - 1);
                    }

                    foreach (var scale in GridScales)
                    {
                        text = new FormattedText(scale.Value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                            new Typeface("Arial"), s_textHeight, Brushes.White);
                        // Each scale is drawn twice: once ending 2 units from the right edge and
                        // once starting 2 units from the left edge. step is reused from the
                        // vertical lines.
                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, y));
                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, y));
                        y = y + step;
                    }
                }
            }

        }
    }
}
