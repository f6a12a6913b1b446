/*
 * Draws a fader's scale by splitting the comma-separated ScaleLabels string and drawing each label
 * with a small dot beside it. Labels are either spaced evenly along the control or, when the
 * DataContext is a SelectableRealAssignerControlData, placed where their numeric value maps
 * through the view model's ValueToControlPosition. The control subscribes to that view model's
 * LawChanged event when data arrives or on load, and drops the subscription on unload or when the
 * data changes. A law change, a label or orientation change, or becoming visible calls
 * InvalidateVisual so that OnRender redraws the whole scale.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Logique d'interaction pour FaderScale.xaml
    /// </summary>
    public partial class FaderScale
    {
        private const double GapBetweenDigitAndEllipse = 3d;

        /// <summary>
        /// Data whose LawChanged event is currently subscribed, or null when there is none;
        /// OnRender reads it to choose between even spacing and value-based placement.
        /// </summary>
        private SelectableRealAssignerControlData assignerControlData;

        public FaderScale()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public static readonly DependencyProperty ScaleLabelsProperty =
            DependencyProperty.Register(nameof(ScaleLabels), typeof(string), typeof(FaderScale),
                                        new PropertyMetadata(string.Empty,
                                                            new PropertyChangedCallback(
                                                                OnScaleLabelsPropertyChanged)));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(FaderScale),
                                        new PropertyMetadata(Orientation.Vertical,
                                                            new PropertyChangedCallback(OnOrientationPropertyChanged)));

        private void OnLawChanged(object sender, EventArgs eventArgs)
        {
            InvalidateVisual();
        }

        private void SubscribeToLawChanged()
        {
            // The null check on the stored data stops a second subscription when both Loaded and
            // DataContextChanged run for the same data.
            if (DataContext is SelectableRealAssignerControlData controlData && assignerControlData == null)
            {
                controlData.RealValueViewModel.Value.LawChanged += OnLawChanged;
                assignerControlData = controlData;
                InvalidateVisual();
            }
        }

        private void UnsubscribeFromLawChanged()
        {
            if (assignerControlData != null)
            {
                // Detaches through the stored data rather than through DataContext, because
                // DataContext may already hold the new value when this runs.
                assignerControlData.RealValueViewModel.Value.LawChanged -= OnLawChanged;
                assignerControlData = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Unsubscribe from the old data before subscribing to the new one; the reverse order
            // would be skipped by the null guard in SubscribeToLawChanged and leave the new data
            // unsubscribed.
            UnsubscribeFromLawChanged();
            SubscribeToLawChanged();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToLawChanged();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromLawChanged();
        }

        private static void OnScaleLabelsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((FaderScale)source).InvalidateVisual();
        }

        public string ScaleLabels
        {
            get => (string)GetValue(ScaleLabelsProperty);

            set => SetValue(ScaleLabelsProperty, value);
        }

        private static void OnOrientationPropertyChanged(DependencyObject source,
                                                         DependencyPropertyChangedEventArgs e)
        {
            ((FaderScale)source).InvalidateVisual();
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);

            set => SetValue(OrientationProperty, value);
        }

        [SuppressMessage("ReSharper", "RedundantOverridenMethod")]
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Taken into a local so the whole render uses one reference, even if the field changes
            // during drawing.
            var controlData = assignerControlData;
            base.OnRender(drawingContext);

            // An empty string splits into one element, so the count check below draws nothing; it
            // also keeps the division by count - 1 from dividing by zero.
            var labels = ScaleLabels.Split(',');
            var count = labels.Length;

            if (count < 2 || IsVisible == false)
            {
                return;
            }

            // While bound data has no law, nothing is drawn; the LawChanged subscription triggers
            // a redraw once one is set.
            if (controlData != null && controlData.RealValueViewModel.Value.Law == null)
            {
                return;
            }

            // Even spacing: x is the centre across the fader and step is the gap between labels
            // along it; for example, 5 labels over a height of 200 gives step 50 and ticks at 0,
            // 50, 100, 150 and 200.
            double x = ActualWidth / 2;
            double step = ActualHeight / (count - 1);
            double midHeight = FontSize / 2;
            double marginTop = 2;    // Just for horizontal
            if (Orientation == Orientation.Horizontal)
            {
                x = ActualHeight / 2;
                step = ActualWidth / (count - 1);
            }
            // PixelsPerDip makes FormattedText measure correctly on high-DPI screens.
            double screenDpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (int i = 0; i < count; i++)
            {
                string value = labels[i];
                FormattedText ft;

                // ReSharper disable StringLiteralTypo
                if (labels[i].Contains("-∞"))
                {
                    ft = new FormattedText(labels[i].Trim(new[] { '-' }),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight, new Typeface(FontFamily,
                            FontStyles.Normal, FontWeights.Bold,
                            FontStretch), FontSize + 4, Foreground,
                        screenDpi);
                    value = (-10000D).ToString(CultureInfo.InvariantCulture);
                }
                else if (labels[i] == "0")
                {
                    ft = new FormattedText(labels[i], CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretch), FontSize + 2,
                        Foreground, screenDpi);
                }
                // ReSharper restore StringLiteralTypo
                else
                {
                    // Minus signs are trimmed only from the displayed text, so "-20" shows as "20"
                    // but value keeps "-20" for positioning.
                    ft = new FormattedText(
                        labels[i].Trim(new[] { '-' }),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretch),
                        FontSize,
                        Foreground,
                        screenDpi);
                }

                // Half of the measured text height, used to centre each label on its tick.
                midHeight = ft.Height / 2;

                if (Orientation == Orientation.Vertical)
                {
                    // With right alignment the text ends at x; the dot's centre is 2.5 + 3.0
                    // further right, leaving a 3-unit gap before the radius-2.5 dot.
                    ft.TextAlignment = TextAlignment.Right;
                    if (controlData == null)
                    {
                        drawingContext.DrawText(ft, new Point(x, i * step - midHeight));
                        drawingContext.DrawEllipse(Foreground,
                            null,
                            new Point(x + 2.5 + 3.0, i * step),
                            2.5,
                            2.5);
                    }
                    else if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out step))
                    {
                        // The control position is treated as a 0–10 scale and inverted so that
                        // higher positions sit nearer the top; position 7.5 on a height of 200
                        // gives 200 - 150 = 50.
                        step = ActualHeight - controlData.RealValueViewModel.Value.ValueToControlPosition(step) * ActualHeight / 10;
                        drawingContext.DrawText(ft, new Point(x, step - midHeight));
                        drawingContext.DrawEllipse(Foreground, null, new Point(x + 2.5 + 3.0, step), 2.5, 2.5);
                    }
                }
                else
                {
                    // Centre alignment centres each label on its tick.
                    ft.TextAlignment = TextAlignment.Center;
                    if (controlData == null)
                    {
                        // The "0" label starts at the top edge instead of at marginTop, because
                        // its font is larger.
                        if (labels[i] == "0")
                        {
                            drawingContext.DrawText(ft, new Point(i * step, 0));
                        }
                        else
                        {
                            drawingContext.DrawText(ft, new Point(i * step, marginTop));
                        }
                        // The dot sits below the text, at marginTop plus one line of FontSize plus
                        // the 5.5 offset.
                        drawingContext.DrawEllipse(Foreground,
                            null,
                            new Point(i * step, marginTop + FontSize + 2.5 + 3.0),
                            2.5,
                            2.5);
                    }
                    else if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out step))
                    {
                        // Horizontal positions are not inverted: position 0 is at the left, and
                        // 2.5 on a width of 400 gives 100.
                        step = controlData.RealValueViewModel.Value.ValueToControlPosition(step) * ActualWidth / 10;

                        if (labels[i] == "0")
                        {
                            drawingContext.DrawText(ft, new Point(step, 0));
                        }
                        else
                        {
                            drawingContext.DrawText(ft, new Point(step, marginTop));
                        }

                        drawingContext.DrawEllipse(Foreground,
                            null,
                            new Point(step, marginTop + FontSize + 2.5 + 3.0),
                            2.5,
                            2.5);
                    }
                }
            }
        }

        /// <summary>
        /// OnRender draws nothing while the control is invisible, so a redraw is requested when it
        /// becomes visible.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                InvalidateVisual();
            }
        }
    }
}
