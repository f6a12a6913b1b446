using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class GenericNeedleMeter
    {
        #region Constants

        private const double RefreshMs = 8;

        private const double GreenHue = 120;
        private const double RedHue = 0;

        private const double DegsToRads = Math.PI / 180;

        private const double CanvasMargin = 6;
        private const double ScaleLineLength = 18;
        private const double ScaleLineWidth = 2;
        private const double ScaleTextBlockHeight = 12;
        private const double ScaleBoxWidth = 20;
        private const double NeedleWidth = 3;
        private const double NeedleScaleLineOverlap = 0.5;
        private const double CaseOuterWidth = 4;
        private const double CaseInnerWidth = 2;

        private static readonly SolidColorBrush s_defaultScaleBrush 
            = new SolidColorBrush(Color.FromRgb(0xBB, 0xC1, 0xC1));

        #endregion Constants

        #region Dependency properties

        public static readonly DependencyProperty SlotValueConversionMethodProperty
            = DependencyProperty.Register(nameof(SlotValueConversionMethod),
                typeof(MeteredValue.SlotValueConversionMethod), typeof(GenericNeedleMeter),
                new PropertyMetadata(MeteredValue.SlotValueConversionMethod.LinearToDb, (s, e) =>
                {
                    ((GenericNeedleMeter)s).UpdateConversionMethod();
                }));

        public static readonly DependencyProperty MultiSlotCombinationMethodProperty
            = DependencyProperty.Register(nameof(MultiSlotCombinationMethod),
                typeof(MeteredValue.MultiSlotCombinationMethod), typeof(GenericNeedleMeter),
                new PropertyMetadata(MeteredValue.MultiSlotCombinationMethod.Max, (s, e) =>
                {
                    ((GenericNeedleMeter)s).UpdateCombinationMethod();
                }));

        public static readonly DependencyProperty MeterTypeProperty
            = DependencyProperty.Register(nameof(MeterType),
                typeof(MeterDisplayType), typeof(GenericNeedleMeter),
                new PropertyMetadata(MeterDisplayType.SignalSmall, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.OnMeterTypeChanged();
                }));

        public static readonly DependencyProperty UseAbsValueScaleLabelsProperty
            = DependencyProperty.Register(nameof(UseAbsValueScaleLabels),
                typeof(bool), typeof(GenericNeedleMeter),
                new PropertyMetadata(false, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.RebuildScale();
                }));

        public static readonly DependencyProperty UnitsProperty
            = DependencyProperty.Register(nameof(Units),
                typeof(string), typeof(GenericNeedleMeter),
                new PropertyMetadata("dB"));

        public static readonly DependencyProperty LegendProperty
            = DependencyProperty.Register(nameof(Legend),
                typeof(string), typeof(GenericNeedleMeter),
                new PropertyMetadata(""));

        public static readonly DependencyProperty ScaleBrushProperty
            = DependencyProperty.Register(nameof(ScaleBrush),
                typeof(Brush), typeof(GenericNeedleMeter),
                new PropertyMetadata(s_defaultScaleBrush));

        public static readonly DependencyProperty NeedleBrushProperty
            = DependencyProperty.Register(nameof(NeedleBrush),
                typeof(Brush), typeof(GenericNeedleMeter),
                new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty AngleRangeProperty
            = DependencyProperty.Register(nameof(AngleRange),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(90.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.OnAngleRangeChanged();
                }));

        public static readonly DependencyProperty RestingValueProperty
            = DependencyProperty.Register(nameof(RestingValue),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateNullValue();
                }));

        public static readonly DependencyProperty ReleaseMsProperty
            = DependencyProperty.Register(nameof(ReleaseMs),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateReleaseCoefficient();
                }));

        public static readonly DependencyProperty LedPeakThresholdProperty
            = DependencyProperty.Register(nameof(LedPeakThreshold),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty LedPeakHoldSecondsProperty
            = DependencyProperty.Register(nameof(LedPeakHoldSeconds),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateLedPeakHoldTicks();
                }));

        public static readonly DependencyProperty LedPeakThresholdColourHueProperty
            = DependencyProperty.Register(nameof(LedPeakThresholdColourHue),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateLedDeltaPerFrame();
                }));

        public static readonly DependencyProperty DefaultLedColourHueProperty
            = DependencyProperty.Register(nameof(DefaultLedColourHue),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(GreenHue, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateLedDeltaPerFrame();
                }));

        public static readonly DependencyProperty LedPeakReleaseMsProperty
            = DependencyProperty.Register(nameof(LedPeakReleaseMs),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(250.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateLedDeltaPerFrame();
                }));
        
        public static readonly DependencyProperty RangeFillMinProperty
            = DependencyProperty.Register(nameof(RangeFillMin),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateRangeFill();
                }));

        public static readonly DependencyProperty RangeFillMaxProperty
            = DependencyProperty.Register(nameof(RangeFillMax),
                typeof(double), typeof(GenericNeedleMeter),
                new PropertyMetadata(0.0, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateRangeFill();
                }));

        public static readonly DependencyProperty ShowRangeFillProperty
            = DependencyProperty.Register(nameof(ShowRangeFill),
                typeof(bool), typeof(GenericNeedleMeter),
                new PropertyMetadata(false, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.UpdateRangeFill();
                }));

        public static readonly DependencyProperty RangeFillBrushProperty
            = DependencyProperty.Register("RangeFillBrush",
                typeof(SolidColorBrush), typeof(GenericNeedleMeter));

        public static readonly DependencyProperty UseWindowOverlayProperty
            = DependencyProperty.Register(nameof(UseWindowOverlay),
                typeof(bool), typeof(GenericNeedleMeter),
                new PropertyMetadata(false, (s, e) =>
                {
                    var meter = (GenericNeedleMeter)s;
                    meter.OnUseWindowOverlayChanged();
                }));

        #endregion Dependency properties

        static GenericNeedleMeter()
        {
            // A frozen brush can be shared as the default value by all instances and dispatchers.
            s_defaultScaleBrush.Freeze();
        }

        public GenericNeedleMeter()
        {
            // Order matters: the angle limits must be set before ResetNeedle, because ValueToAngle
            // clamps to _minAngle and _halfAngle, which start at zero.
            InitializeComponent();

            _v.NullValue = RestingValue;
            _v.ConversionMethod = SlotValueConversionMethod;
            _v.CombinationMethod = MultiSlotCombinationMethod;

            UpdateLedColours();

            UpdateLightReflection();
            UpdateAngleLimits();
            UpdateScaleRadius();
            UpdateReleaseCoefficient();
            UpdateInvertedMeter();
            UpdateLedDeltaPerFrame();
            UpdateMeterInfo();
            ResetNeedle();
        }

        public MeteredValue.SlotValueConversionMethod SlotValueConversionMethod
        {
            get => (MeteredValue.SlotValueConversionMethod)GetValue(SlotValueConversionMethodProperty);
            set => SetValue(SlotValueConversionMethodProperty, value);
        }

        private void UpdateConversionMethod()
        {
            _v.ConversionMethod = SlotValueConversionMethod;
        }

        public MeteredValue.MultiSlotCombinationMethod MultiSlotCombinationMethod
        {
            get => (MeteredValue.MultiSlotCombinationMethod)GetValue(MultiSlotCombinationMethodProperty);
            set => SetValue(MultiSlotCombinationMethodProperty, value);
        }

        private void UpdateCombinationMethod()
        {
            _v.CombinationMethod = MultiSlotCombinationMethod;
        }

        public MeterDisplayType MeterType
        {
            get => (MeterDisplayType)GetValue(MeterTypeProperty);
            set => SetValue(MeterTypeProperty, value);
        }

        private void OnMeterTypeChanged()
        {
            UpdateReleaseCoefficient();
            UpdateInvertedMeter();
            RebuildScale();
            UpdateRangeFill();
        }

        public bool UseAbsValueScaleLabels
        {
            get => (bool)GetValue(UseAbsValueScaleLabelsProperty);
            set => SetValue(UseAbsValueScaleLabelsProperty, value);
        }

        public string Units
        {
            get => (string)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        public string Legend
        {
            get => (string)GetValue(LegendProperty);
            set => SetValue(LegendProperty, value);
        }

        public Brush ScaleBrush
        {
            get => (Brush)GetValue(ScaleBrushProperty);
            set => SetValue(ScaleBrushProperty, value);
        }

        public Brush NeedleBrush
        {
            get => (Brush)GetValue(NeedleBrushProperty);
            set => SetValue(NeedleBrushProperty, value);
        }

        public double AngleRange
        {
            get => (double)GetValue(AngleRangeProperty);
            set => SetValue(AngleRangeProperty, value);
        }

        private void OnAngleRangeChanged()
        {
            UpdateAngleLimits();
            UpdateScaleRadius();
        }

        public double RestingValue
        {
            get => (double)GetValue(RestingValueProperty);
            set => SetValue(RestingValueProperty, value);
        }

        private void UpdateNullValue()
        {
            _v.NullValue = RestingValue;
        }

        public double ReleaseMs
        {
            get => (double)GetValue(ReleaseMsProperty);
            set => SetValue(ReleaseMsProperty, value);
        }

        public double LedPeakThreshold
        {
            get => (double)GetValue(LedPeakThresholdProperty);
            set => SetValue(LedPeakThresholdProperty, value);
        }

        public double LedPeakHoldSeconds
        {
            get => (double)GetValue(LedPeakHoldSecondsProperty);
            set => SetValue(LedPeakHoldSecondsProperty, value);
        }

        private void UpdateLedPeakHoldTicks()
        {
            // Pre-compute constants so the refresh timer doesn't have to
            _ledPeakHoldTicks = (long)(LedPeakHoldSeconds * Stopwatch.Frequency);
            ResetLedPeakHold(); // Reset state
        }

        public double LedPeakThresholdColourHue
        {
            get => (double)GetValue(LedPeakThresholdColourHueProperty);
            set => SetValue(LedPeakThresholdColourHueProperty, value);
        }

        public double DefaultLedColourHue
        {
            get => (double)GetValue(DefaultLedColourHueProperty);
            set => SetValue(DefaultLedColourHueProperty, value);
        }

        public double LedPeakReleaseMs
        {
            get => (double)GetValue(LedPeakReleaseMsProperty);
            set => SetValue(LedPeakReleaseMsProperty, value);
        }

        public double RangeFillMin
        {
            get => (double)GetValue(RangeFillMinProperty);
            set => SetValue(RangeFillMinProperty, value);
        }

        public double RangeFillMax
        {
            get => (double)GetValue(RangeFillMaxProperty);
            set => SetValue(RangeFillMaxProperty, value);
        }

        public bool ShowRangeFill
        {
            get => (bool)GetValue(ShowRangeFillProperty);
            set => SetValue(ShowRangeFillProperty, value);
        }

        private SolidColorBrush RangeFillBrush
        {
            get => (SolidColorBrush)GetValue(RangeFillBrushProperty);
            set => SetValue(RangeFillBrushProperty, value);
        }

        public bool UseWindowOverlay
        {
            get => (bool)GetValue(UseWindowOverlayProperty);
            set => SetValue(UseWindowOverlayProperty, value);
        }

        private void OnUseWindowOverlayChanged()
        {
            RebuildScale();
            UpdateRangeFill();
            UpdateWindowOverlay();
            UpdateNeedleGeometry();
            UpdateLightReflection();
        }

        private readonly MeteredValue _v = new MeteredValue();
        private double _hueDegrees = GreenHue;

        /// <summary>
        /// A single timer is shared by every meter, at Send priority so ticks are not delayed
        /// behind other dispatcher work. Each subscribed handler keeps its meter reachable until it
        /// is unsubscribed.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
        {
            Interval = TimeSpan.FromMilliseconds(RefreshMs),
            IsEnabled = true,
        };

        #region UI logic

        /// <summary>
        /// The box is 4px taller with the overlay, which moves ticks and labels inward from the
        /// banner edge.
        /// </summary>
        private double ScaleBoxHeight => UseWindowOverlay ? 36 : 32;

        private void OnScaleCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScaleRadius();
        }

        private void OnRangeFillCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRangeFill();
        }

        private void OnWindowOverlayCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWindowOverlay();
        }

        private void OnNeedleCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateNeedleGeometry();
        }

        private void OnCaseCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCaseGeometry();
        }

        private void OnDisabledGlassCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateDisabledGlassGeometry();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Old slot data could drive the needle to a stale level on the first tick.
            _v.Reset(); // Throw away old data (might be a while since last visible)

            // Reset the needle, and make sure the refresh timer is only subscribed to once
            ResetNeedle();
            // Removing before adding keeps one subscription per meter, even when Loaded fires more
            // than once.
            s_refreshTimer.Tick -= RefreshTimerCallback;
            s_refreshTimer.Tick += RefreshTimerCallback;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stop the refresh timer from running whilst we're invisible
            s_refreshTimer.Tick -= RefreshTimerCallback;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Always unsubscribe first so that repeated visibility changes never stack handlers.
            s_refreshTimer.Tick -= RefreshTimerCallback;

            if (IsVisible)
            {
                s_refreshTimer.Tick += RefreshTimerCallback;
            }
            else
            {
                // A hidden meter rests, so it reappears at its resting angle and not at a stale
                // position.
                ResetNeedle();
            }
        }
        #endregion UI logic

        protected override void OnSingleMeterBarsPropertyChanged()
        {
            UpdateMeterInfo();
        }

        private void UpdateMeterInfo()
        {
            // Only the first bar drives the needle. With no bars the value source has no meter
            // info.
            _v.MeterInfo = SingleMeterBars?.Count >= 1 ? SingleMeterBars[0] : null;
            _v.Reset();
        }

        #region Required computations

        private double _lpfDbToDampingFnCoeff;

        private void UpdateReleaseCoefficient()
        {
            // One-pole smoothing per refresh tick: each tick the needle covers this fraction of
            // the remaining gap. ReleaseMs 0 gives 1, so the needle jumps. Example: ReleaseMs 100
            // gives 1 - e^(-8/100) ≈ 0.077, about 7.7% per 8 ms tick.
            _lpfDbToDampingFnCoeff = ReleaseMs.Equals(0) ? 1 : 1 - Math.Exp(-RefreshMs / ReleaseMs);
            _invertedMeter = MeterTableScale.IsInverted(MeterType);
        }

        private bool _invertedMeter;

        private void UpdateInvertedMeter()
        {
            _invertedMeter = MeterTableScale.IsInverted(MeterType);
        }

        private long _ledPeakHoldTicks;
        private long _ledFrameCountdown;
        private double _ledDeltaPerFrame;

        private void UpdateLedDeltaPerFrame()
        {
            // Hue step added on each refresh tick once the hold has expired. Example: default hue
            // 120, threshold hue 0 and 250 ms release give 120 * 8 / 250 = 3.84° per tick, so
            // about 31 ticks to fade back. A zero release gives an infinite step, which the clamp
            // in the timer turns into an immediate return to the default hue.
            _ledDeltaPerFrame = (DefaultLedColourHue - LedPeakThresholdColourHue) * RefreshMs / LedPeakReleaseMs;            
        }

        private double _halfAngle, _minAngle;

        private void UpdateAngleLimits()
        {
            _halfAngle = 0.5 * AngleRange;
            _minAngle = -_halfAngle;
        }

        private double ValueToAngle(double dB)
        {
            double normalizedPosition = MeterTableScale.GetMeterFill(dB, MeterType, null);
            // Inverted scales run in reverse, so position 0 maps to the right-hand end.
            double position = MeterTableScale.IsInverted(MeterType) ? 1 - normalizedPosition : normalizedPosition;
            // The result is clamped so out-of-range values pin the needle at a scale end and do
            // not swing past it.
            return RangeLimitHelper.RangeLimit(_minAngle + position * (_halfAngle - _minAngle),
                _minAngle, _halfAngle);
        }

        #endregion Required computations

        private void UpdateScaleRadius()
        {
            double width = _scaleCanvas.ActualWidth;
            double angleRange = AngleRange; // So we don't re-read value from dependency property 3 times
            // Before layout the width is 0, and a zero angle range would make sin() zero. A zero
            // radius makes every other geometry update return early.
            if (width.Equals(0) || angleRange.Equals(0))
            {
                _scaleRadius = 0;
                return;
            }

            // Half the chord at the scale ends, minus the 10px tick offset and the margin, divided
            // by sin(half angle) gives the pivot-to-tick radius. Example: width 200, AngleRange 90
            // gives s = 100 - 7.07 - 6 = 86.93 and a radius of 86.93 / 0.707 ≈ 122.9, so the
            // outermost ticks at ±45° stay inside the canvas.
            double s = 0.5 * width - 10 * Math.Cos(0.5 * angleRange * DegsToRads);

            s -= CanvasMargin;

            _scaleRadius = s / Math.Sin(0.5 * angleRange * DegsToRads);

            RebuildScale();
            UpdateRangeFill();
            UpdateWindowOverlay();
            UpdateNeedleGeometry();
        }

        private double _scaleRadius;

        private void RebuildScale()
        {
            double width = _scaleCanvas.ActualWidth;
            double radius = _scaleRadius;
            if (width.Equals(0) || radius <= 0)
                return;

            // Index 0 is the legend TextBlock declared in XAML, so every child after it is a tick
            // from an earlier build.
            _scaleCanvas.Children.RemoveRange(1, _scaleCanvas.Children.Count - 1);

            // Draw new ticks, one per label
            foreach (double label in MeterTableScale.Labels(MeterType))
            {
                var scaleBox = new Canvas { Width = ScaleBoxWidth, Height = ScaleBoxHeight };

                // 2px wide, 18px tall
                var scaleLine = new Rectangle { Width = ScaleLineWidth, Height = ScaleLineLength };
                scaleLine.SetBinding(Shape.FillProperty, new Binding
                {
                    Source = this,
                    Path = new PropertyPath(ScaleBrushProperty)
                });

                scaleBox.Children.Add(scaleLine);
                scaleLine.SetValue(Canvas.LeftProperty, 0.5 * (ScaleBoxWidth - ScaleLineWidth));
                scaleLine.SetValue(Canvas.TopProperty, ScaleBoxHeight - ScaleLineLength);

                // Only the label text is made absolute. The tick is still placed using the signed
                // value.
                double scaleLabelValue = UseAbsValueScaleLabels ? Math.Abs(label) : label;

                // 12px tall, full size of the 20px wide parent canvas
                var scaleLabel = new TextBlock
                {
                    Width = ScaleBoxWidth, Height = ScaleTextBlockHeight, FontWeight = FontWeights.Normal,
                    TextAlignment = TextAlignment.Center,

                    Text = scaleLabelValue.ToString(CultureInfo.InvariantCulture)
                };
                scaleLabel.SetBinding(TextBlock.FontFamilyProperty, new Binding
                {
                    Source = this,
                    Path = new PropertyPath(FontFamilyProperty)
                });
                scaleLabel.SetBinding(TextBlock.FontSizeProperty, new Binding
                {
                    Source = this,
                    Path = new PropertyPath(FontSizeProperty)
                });
                scaleLabel.SetBinding(TextBlock.ForegroundProperty, new Binding
                {
                    Source = this,
                    Path = new PropertyPath(ScaleBrushProperty)
                });

                scaleBox.Children.Add(scaleLabel);

                _scaleCanvas.Children.Add(scaleBox);

                scaleBox.SetValue(Canvas.LeftProperty, 0.5 * (width - ScaleBoxWidth));
                scaleBox.SetValue(Canvas.TopProperty, CanvasMargin);

                // Then we need to rotate round the base of the needle
                scaleBox.RenderTransform = new RotateTransform(ValueToAngle(label), 0.5 * ScaleBoxWidth, radius);
            }

            // The legend is anchored 8px above the canvas bottom and spans the full width, so its
            // centred text sits under the pivot.
            _labelTextBlock.SetValue(Canvas.BottomProperty, 8.0);
            _labelTextBlock.Width = width;
        }

        private Point PointOnArc(Point origin, double radius, double angleDegrees)
        {
            double offsetX = radius * Math.Sin(angleDegrees * DegsToRads);
            double offsetY = -radius * Math.Cos(angleDegrees * DegsToRads);
            return origin + new Vector(offsetX, offsetY);
        }

        private void UpdateRangeFill()
        {
            if (!ShowRangeFill)
                return;

            double radius = _scaleRadius;
            double width = _rangeFillCanvas.ActualWidth;
            if (width.Equals(0) || radius <= 0)
                return;

            double startRadius, endRadius;
            if (UseWindowOverlay)
            {
                // With the overlay, the fill is a full wedge from the pivot and is clipped to the
                // banner shape.
                startRadius = radius;
                endRadius = 0;
                _rangeFillCanvas.Clip = _windowOverlayGeometry;
            }
            else
            {
                // Without the overlay, the fill band covers exactly the radial span of the tick
                // lines, which lie between radius - box height and 18px further in.
                startRadius = radius - ScaleBoxHeight + ScaleLineLength;
                endRadius = startRadius - ScaleLineLength;
                _rangeFillCanvas.Clip = null;
            }

            double startAngle = ValueToAngle(RangeFillMin);
            double endAngle = ValueToAngle(RangeFillMax);
            // Same pivot as the ticks and needle. The vertical offset must match CanvasMargin +
            // radius, or the arcs drift off the scale.
            var origin = new Point(0.5 * width, CanvasMargin + radius);

            _rangeOuterStart.StartPoint = PointOnArc(origin, startRadius, startAngle);
            _rangeOuterArc.Point = PointOnArc(origin, startRadius, endAngle);
            _rangeInnerEnd.Point = PointOnArc(origin, endRadius, endAngle);
            _rangeInnerArc.Point = PointOnArc(origin, endRadius, startAngle);

            _rangeOuterArc.Size = new Size(startRadius, startRadius);
            _rangeInnerArc.Size = new Size(endRadius, endRadius);
        }

        private void UpdateWindowOverlay()
        {
            if (!UseWindowOverlay)
                return;

            double radius = _scaleRadius;
            double width = _windowOverlayCanvas.ActualWidth;
            if (width.Equals(0) || radius <= 0)
                return;

            // The outer edge lies midway in the gap between the tick line and the label, and the
            // inner edge lies one tick length below the boxes.
            double startRadius = radius - ScaleBoxHeight + ScaleLineLength +
                                 0.5 * (ScaleBoxHeight - ScaleLineLength - ScaleTextBlockHeight);
            double endRadius = radius - ScaleBoxHeight - ScaleLineLength;
            // The banner runs 5% of the range past each end so the outer ticks are not cut.
            // Example: AngleRange 90 adds 4.5° on each side.
            double startAngle = _minAngle - 0.05 * AngleRange;
            double endAngle = _halfAngle + 0.05 * AngleRange;
            var origin = new Point(0.5 * width, CanvasMargin + radius);

            _windowOverlayBannerStart.StartPoint = PointOnArc(origin, startRadius, startAngle);
            _windowOverlayBannerArc.Point = PointOnArc(origin, startRadius, endAngle);
            _windowOverlayBannerEnd.Point = PointOnArc(origin, endRadius, endAngle);
            _windowOverlayBannerInnerArc.Point = PointOnArc(origin, endRadius, startAngle);

            _windowOverlayBannerArc.Size = new Size(startRadius, startRadius);
            _windowOverlayBannerInnerArc.Size = new Size(endRadius, endRadius);

            // The overlay draws only inside its own banner shape. The range fill and the needle
            // reuse the same geometry as their clip.
            _windowOverlayCanvas.Clip = _windowOverlayGeometry;
        }

        private void UpdateNeedleGeometry()
        {
            double radius = _scaleRadius;
            double width = _needleCanvas.ActualWidth;
            double height = _needleCanvas.ActualHeight;
            if (width.Equals(0) || height.Equals(0) || radius <= 0)
                return;

            // The needle tip stops 9px above the bottom of the scale box, which overlaps the 18px
            // tick line by half. Example: with a box height of 32 the tip is 23px below the box
            // top.
            double radiusHeight = radius - ScaleBoxHeight + 9;

            // On very small meters the needle would get a negative length, so the previous
            // geometry is kept.
            if (radiusHeight > 0)
            {
                // Stretch doesn't work with Canvas, so we must set the width explicitly
                _needle.SetValue(Canvas.TopProperty, CanvasMargin + (radius - radiusHeight));
                _needle.SetValue(Canvas.LeftProperty, 0.5 * (width - NeedleWidth));
                _needle.Width = NeedleWidth;
                _needle.Height = radiusHeight;

                _needleRotate.CenterX = 0.5 * NeedleWidth;
                // Rotation is about the needle base, which is the pivot shared with the scale.
                _needleRotate.CenterY = radiusHeight;
            }

            if (UseWindowOverlay)
            {
                _needleCanvas.Clip = _windowOverlayGeometry;
            }
            else
            {
                // The needle is clipped to its canvas so a rotated needle never draws over the
                // case.
                _needleCanvas.Clip = new RectangleGeometry(new Rect(0, 0, width, height));
            }
        }

        private void ResetNeedle()
        {
            // Setting the angle directly bypasses the release smoothing.
            _needleRotate.Angle = ValueToAngle(RestingValue);
            ResetLedPeakHold();
        }

        private void ResetLedPeakHold()
        {
            _ledFrameCountdown = 0;
            // Colours are only rebuilt when the hue actually changes, so idle ticks cost nothing.
            if (!_hueDegrees.Equals(DefaultLedColourHue))
            {
                _hueDegrees = DefaultLedColourHue;
                UpdateLedColours();
            }
        }

        private void RefreshTimerCallback(object sender = null, EventArgs e = null)
        {
            // When not visible, don't bother updating the meter UI object visuals
            if (!IsVisible)
                return;

            // When MeterIn is off, the needle is held at rest and the peak colour is cleared on
            // every tick.
            if (MeterIn)
            {
                _v.Refresh();

                // Needle
                double newAngle = ValueToAngle(_v.Value);
                // Moves towards a louder reading are applied at once and only falls are smoothed.
                // On an inverted meter a louder reading has a smaller angle, so the comparison
                // flips.
                if (_lpfDbToDampingFnCoeff.Equals(1) ||
                    _invertedMeter && newAngle <= _needleRotate.Angle ||
                    !_invertedMeter && newAngle >= _needleRotate.Angle)
                {
                    _needleRotate.Angle = newAngle;
                }
                else
                {
                    // Exponential approach towards the target angle. The needle gets close to the
                    // new angle but never overshoots it.
                    _needleRotate.Angle += (newAngle - _needleRotate.Angle) * _lpfDbToDampingFnCoeff;
                }

                // Peak hold
                if (LedPeakHoldSeconds > 0)
                {
                    double newLedHue = _hueDegrees;
                    long now = Stopwatch.GetTimestamp();
                    if (_invertedMeter && _v.Value <= LedPeakThreshold ||
                        !_invertedMeter && _v.Value >= LedPeakThreshold)
                    {
                        // Each reading at or past the threshold pushes the hold deadline forward,
                        // in Stopwatch ticks. The hue does not start fading until the level has
                        // stayed below the threshold for the whole hold time.
                        _ledFrameCountdown = now + _ledPeakHoldTicks;
                        newLedHue = LedPeakThresholdColourHue;
                    }
                    else if (now >= _ledFrameCountdown)
                    {
                        newLedHue += _ledDeltaPerFrame;
                        // The step can have either sign, depending on which hue is larger. Clamp
                        // on the matching side so the fade stops exactly at the default hue.
                        if (_ledDeltaPerFrame < 0)
                        {
                            if (newLedHue < DefaultLedColourHue)
                                newLedHue = DefaultLedColourHue;
                        }
                        else if (newLedHue > DefaultLedColourHue)
                        {
                            newLedHue = DefaultLedColourHue;
                        }
                    }

                    if (!_hueDegrees.Equals(newLedHue))
                    {
                        _hueDegrees = newLedHue;
                        UpdateLedColours();
                    }
                }
            }
            else
            {
                // Reset the needle to its resting angle
                ResetNeedle();
            }
        }

        #region Geometry settings

        private void UpdateCaseGeometry()
        {
            double width = _caseCanvas.ActualWidth, height = _caseCanvas.ActualHeight;

            _outerStart.StartPoint = new Point(0, 0);
            _outerUp.Point = new Point(CaseOuterWidth, CaseOuterWidth);
            _outerDown.Point = new Point(CaseOuterWidth, height - CaseOuterWidth);
            _outerEnd.Point = new Point(0, height);

            _outerTopStart.StartPoint = new Point(width, 0);
            _outerUpRight.Point = new Point(width - CaseOuterWidth, CaseOuterWidth);
            _outerDownLeft.Point = new Point(CaseOuterWidth, CaseOuterWidth);
            _outerTopEnd.Point = new Point(0, 0);

            _outerBottomStart.StartPoint = new Point(width, height);
            _outerLeft.Point = new Point(width - CaseOuterWidth, height - CaseOuterWidth);
            _outerRight.Point = new Point(width - CaseOuterWidth, CaseOuterWidth);
            _outerBottomEnd.Point = new Point(width, 0);

            _outerFooterStart.StartPoint = new Point(0, height);
            _outerFooterLeft.Point = new Point(CaseOuterWidth, height - CaseOuterWidth);
            _outerFooterRight.Point = new Point(width - CaseOuterWidth, height - CaseOuterWidth);
            _outerFooterEnd.Point = new Point(width, height);

            _outerRectangle.StrokeThickness = CaseInnerWidth;
            // The rectangle sits inside the bevel, so the outer width is taken off both sides.
            _outerRectangle.Margin = new Thickness(CaseOuterWidth);
            _outerRectangle.Width = width - 2 * CaseOuterWidth;
            _outerRectangle.Height = height - 2 * CaseOuterWidth;
        }

        private void UpdateDisabledGlassGeometry()
        {
            double width = _disabledGlassCanvas.ActualWidth, height = _disabledGlassCanvas.ActualHeight;

            _leftUpperStart.StartPoint = new Point(CaseOuterWidth, height - CaseOuterWidth);
            _leftUpperRight.Point = new Point(CaseOuterWidth, CaseOuterWidth);
            _leftLowerRight.Point = new Point(width - CaseOuterWidth, CaseOuterWidth);
            // The glass highlight is a quadrilateral whose right edge drops 12% of the inner
            // height, which gives a slanted reflection.
            _leftLowerEnd.Point = new Point(width - CaseOuterWidth, CaseOuterWidth + 0.12 * (height - 2 * CaseOuterWidth));
        }

        #endregion

        private static Color HsvToColor(double alpha, double hueDegrees, double saturation, double value)
        {
            // Convert.ToByte rounds its input and throws outside 0 to 255, so alpha and value must
            // stay between 0 and 1.
            byte alphaByte = Convert.ToByte(alpha * 255);
            // The hue is expected in degrees from 0 to 360. Above 360 every channel except the
            // offset is zero, which gives grey or black. Example: hue 120 gives sector 2, so green
            // is at full chroma and red falls to zero.
            double sector = hueDegrees / 60;
            value *= 255;
            double chroma = saturation * value;
            double secondary = chroma * (1 - Math.Abs(sector % 2 - 1));
            double offset = value - chroma;

            double red, green, blue;
            if (sector <= 1)
            {
                red = chroma;
                green = secondary;
                blue = 0;
            }
            else if (sector <= 2)
            {
                red = secondary;
                green = chroma;
                blue = 0;
            }
            else if (sector <= 3)
            {
                red = 0;
                green = chroma;
                blue = secondary;
            }
            else if (sector <= 4)
            {
                red = 0;
                green = secondary;
                blue = chroma;
            }
            else if (sector <= 5)
            {
                red = secondary;
                green = 0;
                blue = chroma;
            }
            else if (sector <= 6)
            {
                red = chroma;
                green = 0;
                blue = secondary;
            }
            else
            {
                red = green = blue = 0;
            }

            red += offset;
            green += offset;
            blue += offset;
            return Color.FromArgb(alphaByte, Convert.ToByte(red), Convert.ToByte(green), Convert.ToByte(blue));
        }

        private void UpdateLedColours()
        {
            _grad1.Color = HsvToColor(1, _hueDegrees, 0.5, 0.9);
            _grad2.Color = HsvToColor(1, _hueDegrees, 0.75, 0.05);
            // The stops at both ends have zero alpha, so the inner case stroke fades out at the
            // top and bottom and is brightest in the middle.
            _grad3.Color = HsvToColor(0, _hueDegrees, 1, 0.13);
            _grad4.Color = HsvToColor(1, _hueDegrees, 0.57, 0.64);
            _grad5.Color = HsvToColor(0, _hueDegrees, 1, 0.15);

            // The brush is created on first use because the property is registered without a
            // default. It must exist before the XAML fill binding can show a colour.
            if (RangeFillBrush == null)
                RangeFillBrush = new SolidColorBrush();
            // Half alpha, so the scale stays readable through the shaded range.
            RangeFillBrush.Color = HsvToColor(0.5, _hueDegrees, 0.5, 0.5);
        }

        private void UpdateLightReflection()
        {
            _lightReflectionHighlight.Center = new Point(0.5, 0);
            // With the overlay, the gradient origin lies above the control and the ellipse is
            // flattened, so the glow follows the banner and not the full face.
            _lightReflectionHighlight.GradientOrigin =
                UseWindowOverlay ? new Point(0.5, -0.45) : new Point(0.5, 0);

            _lightReflectionHighlight.RadiusX = UseWindowOverlay ? 0.71 : 0.51;
            _lightReflectionHighlight.RadiusY = UseWindowOverlay ? 0.41 : 0.51;
        }
    }
}
