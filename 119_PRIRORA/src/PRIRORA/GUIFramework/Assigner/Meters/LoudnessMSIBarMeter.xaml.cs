/*
 * Drives a WPF vertical loudness meter that shows momentary, short-term and integrated loudness,
 * two peak-hold lines and a loudness-range bar against a target band. Each metered quantity has
 * its own MeteredValue in m_values, keyed by LoudnessValue. Setting a SourceInfo property binds
 * that value to the first entry of its list and redraws. A single static DispatcherTimer calls
 * Refresh on every subscribed instance, which refreshes each value and then UpdateIndicators.
 * UpdateIndicators maps each value through MeterTableScale and ScaleType to a 0–1 fill, scales it
 * by meterBarRow's actual height, and writes heights and margins onto the named XAML elements.
 */
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary> A loudness meter (by configuration).  Available configurations:
    /// - Loudness M
    /// - Loudness M with Peak Hold
    /// - Loudness S
    /// - Loudness S with Peak Hold
    /// - Loudness I
    /// - Peak Loudness M
    /// - Peak Loudness S
    /// - Loudness Range
    /// </summary>
    public partial class LoudnessMSIBarMeter : MeterBarControl
    {
        /// <summary>
        /// One timer shared by all instances, created enabled and never stopped here; instances
        /// only attach and detach Refresh. Because the static timer's Tick holds a reference to
        /// each subscribed instance, the unsubscribe in OnUnloaded is what lets an unloaded meter
        /// stop being updated and referenced.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send) { Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs), IsEnabled = true };

        /// <summary>
        /// The brush and style properties have no change callback, so setting them causes no
        /// recalculation in this class. The target-range brush defaults to black and the others to
        /// white.
        /// </summary>
        public static readonly DependencyProperty BrushMProperty = DependencyProperty.Register(
                nameof(BrushM), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushSProperty = DependencyProperty.Register(
                nameof(BrushS), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushIUnderTargetProperty = DependencyProperty.Register(
                nameof(BrushIUnderTarget), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushIWithinTargetProperty = DependencyProperty.Register(
                nameof(BrushIWithinTarget), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushOverTargetProperty = DependencyProperty.Register(
                nameof(BrushOverTarget), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushScaleUnderTargetProperty = DependencyProperty.Register(
                nameof(BrushScaleUnderTarget), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty BrushTargetRangeProperty = DependencyProperty.Register(
                nameof(BrushTargetRange), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty BrushLraProperty = DependencyProperty.Register(
                nameof(BrushLra), typeof(Brush), typeof(LoudnessMSIBarMeter), new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty LabelTextStyleProperty = DependencyProperty.Register(
                nameof(LabelTextStyle), typeof(Style), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null));

        public static readonly DependencyProperty MeterScaleTextStyleProperty = DependencyProperty.Register(
                nameof(MeterScaleTextStyle), typeof(Style), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null));

        #region Source info

        /// <summary>
        /// Each SourceInfo change calls UpdateSourceInfo for the matching LoudnessValue. The
        /// callback fires only when a different list reference is assigned, so adding items to the
        /// same list in place does not rebind the value.
        /// </summary>
        public static readonly DependencyProperty SourceInfoMProperty = DependencyProperty.Register(
                nameof(SourceInfoM), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessValue.M)));
        public static readonly DependencyProperty SourceInfoMPeakProperty = DependencyProperty.Register(
                nameof(SourceInfoMPeak), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.MPeak)));
        public static readonly DependencyProperty SourceInfoSProperty = DependencyProperty.Register(
                nameof(SourceInfoS), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.S)));
        public static readonly DependencyProperty SourceInfoSPeakProperty = DependencyProperty.Register(
                nameof(SourceInfoSPeak), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.SPeak)));
        public static readonly DependencyProperty SourceInfoIProperty = DependencyProperty.Register(
                nameof(SourceInfoI), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.I)));
        public static readonly DependencyProperty SourceInfoRangeMinProperty = DependencyProperty.Register(
                nameof(SourceInfoRangeMin), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.RangeMin)));
        public static readonly DependencyProperty SourceInfoRangeMaxProperty = DependencyProperty.Register(
                nameof(SourceInfoRangeMax), typeof(List<SingleMeterBarInfo>), typeof(LoudnessMSIBarMeter), new PropertyMetadata(null, (d, e) => ((LoudnessMSIBarMeter)d).UpdateSourceInfo(LoudnessMSIBarMeter.LoudnessValue.RangeMax)));

        #endregion Source info

        /// <summary>
        /// Changing the scale recomputes the below-target row and the target band at once. The
        /// level bars and lines pick up the new scale on the next Refresh tick or source change.
        /// </summary>
        public static readonly DependencyProperty ScaleTypeProperty = DependencyProperty.Register(
                nameof(ScaleType), typeof(MeterDisplayType), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(MeterDisplayType.LoudnessPlus9, (d, e) => ((LoudnessMSIBarMeter)d).UpdateScaleLayout()));
        
        public static readonly DependencyProperty ScaleTextLabelValuesProperty = DependencyProperty.Register(
                nameof(ScaleTextLabelValues), typeof(double[]), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ScaleLineMarkerValuesProperty = DependencyProperty.Register(
                nameof(ScaleLineMarkerValues), typeof(double[]), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(null));

        /// <summary>
        /// This sets the position of the '0' mark of the vertical meter relative to the bottom of the control, in DP.
        /// </summary>
        public static readonly DependencyProperty RelativeToDisplayOffsetProperty = DependencyProperty.Register(
                nameof(RelativeToDisplayOffset), typeof(double), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(0d));

        /// <summary>
        /// A change is copied into the Offset of every MeteredValue. The target band and
        /// PositionRelativeToTargetI are both computed around 0 in scale units, not around this
        /// value.
        /// </summary>
        public static readonly DependencyProperty AbsoluteTargetProperty = DependencyProperty.Register(
                nameof(AbsoluteTarget), typeof(double), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(0d, (d, e) => ((LoudnessMSIBarMeter)d).UpdateTargetOffset()));

        /// <summary>
        /// Half-width of the target band in scale units: the band spans -TargetVariance to
        /// +TargetVariance. A change recomputes the band margins.
        /// </summary>
        public static readonly DependencyProperty TargetVarianceProperty = DependencyProperty.Register(
                nameof(TargetVariance), typeof(double), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(0d, (d, e) => ((LoudnessMSIBarMeter)d).UpdateTargetRange()));

        /// <summary>
        /// This is an output that UpdateIndicators rewrites on each update, so a value set from
        /// outside lasts only until the next update.
        /// </summary>
        public static readonly DependencyProperty PositionRelativeToTargetIProperty = DependencyProperty.Register(
                nameof(PositionRelativeToTargetI), typeof(PositionRelativeToTarget), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(PositionRelativeToTarget.Unknown));

        /// <summary>
        /// Thickness in DP of the peak-hold lines. The line's top edge marks the level, so its
        /// bottom margin is the level height minus this value.
        /// </summary>
        public static readonly DependencyProperty PeakLevelLineHeightProperty = DependencyProperty.Register(
                nameof(PeakLevelLineHeight), typeof(double), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(1d));

        /// <summary>
        /// Thickness in DP of the short-term and integrated level lines, positioned the same way as
        /// the peak lines.
        /// </summary>
        public static readonly DependencyProperty LevelLineHeightProperty = DependencyProperty.Register(
                nameof(LevelLineHeight), typeof(double), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(3d));

        public static readonly DependencyProperty IsOverloadedMProperty = DependencyProperty.Register(
                nameof(IsOverloadedM), typeof(bool), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsOverloadedSProperty = DependencyProperty.Register(
                nameof(IsOverloadedS), typeof(bool), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsOverloadedIProperty = DependencyProperty.Register(
                nameof(IsOverloadedI), typeof(bool), typeof(LoudnessMSIBarMeter),
                new PropertyMetadata(false));

        /// <summary>
        /// One key per metered quantity. Each member needs its own SourceInfo property, its own
        /// case in GetSourceInfo and a default in MakeDefaultMeteredValue.
        /// </summary>
        private enum LoudnessValue
        {
            M,
            MPeak,
            S,
            SPeak,
            I,
            RangeMin,
            RangeMax
        }

        /// <summary>
        /// Unknown is only the default. UpdateIndicators always sets one of the other three.
        /// </summary>
        public enum PositionRelativeToTarget
        {
            Unknown,
            Below,
            Within,
            Above
        }

        /// <summary>
        /// Built from every LoudnessValue member, so m_values[which] has an entry for each defined
        /// key from construction onward.
        /// </summary>
        private readonly Dictionary<LoudnessValue, MeteredValue> m_values = ((LoudnessValue[])Enum.GetValues(typeof(LoudnessValue))).Cast<LoudnessValue>().ToDictionary(areaToken => areaToken, MakeDefaultMeteredValue);

        /// <summary>
        /// These Thickness structs are kept between updates and passed by ref to the line helpers,
        /// so the Bottom each helper writes carries over to the next call. The range-bar margin
        /// uses only Top and Bottom.
        /// </summary>
        private Thickness m_levelMarginS = new Thickness(0d);
        private Thickness m_levelMarginI = new Thickness(0d);
        private Thickness m_peakLevelMarginM = new Thickness(0d);
        private Thickness m_peakLevelMarginS = new Thickness(0d);
        private Thickness m_rangeBarMargin = new Thickness(0d);

        /// <summary>
        /// The lifecycle handlers are attached before InitializeComponent; the timer subscription
        /// itself waits for Loaded.
        /// </summary>
        public LoudnessMSIBarMeter()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;

            InitializeComponent();
        }

        #region Properties

        public Brush BrushM
        {
            get => (Brush)GetValue(BrushMProperty);
            set => SetValue(BrushMProperty, value);
        }

        public Brush BrushS
        {
            get => (Brush)GetValue(BrushSProperty);
            set => SetValue(BrushSProperty, value);
        }

        public Brush BrushIUnderTarget
        {
            get => (Brush)GetValue(BrushIUnderTargetProperty);
            set => SetValue(BrushIUnderTargetProperty, value);
        }

        public Brush BrushIWithinTarget
        {
            get => (Brush)GetValue(BrushIWithinTargetProperty);
            set => SetValue(BrushIWithinTargetProperty, value);
        }

        public Brush BrushOverTarget
        {
            get => (Brush)GetValue(BrushOverTargetProperty);
            set => SetValue(BrushOverTargetProperty, value);
        }

        public Brush BrushScaleUnderTarget
        {
            get => (Brush)GetValue(BrushScaleUnderTargetProperty);
            set => SetValue(BrushScaleUnderTargetProperty, value);
        }

        public Brush BrushTargetRange
        {
            get => (Brush)GetValue(BrushTargetRangeProperty);
            set => SetValue(BrushTargetRangeProperty, value);
        }

        public Brush BrushLra
        {
            get => (Brush)GetValue(BrushLraProperty);
            set => SetValue(BrushLraProperty, value);
        }

        public Style LabelTextStyle
        {
            get => (Style)GetValue(LabelTextStyleProperty);
            set => SetValue(LabelTextStyleProperty, value);
        }

        public Style MeterScaleTextStyle
        {
            get => (Style)GetValue(MeterScaleTextStyleProperty);
            set => SetValue(MeterScaleTextStyleProperty, value);
        }

        #region Source info

        public List<SingleMeterBarInfo> SourceInfoM
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoMProperty);
            set => SetValue(SourceInfoMProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoMPeak
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoMPeakProperty);
            set => SetValue(SourceInfoMPeakProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoS
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoSProperty);
            set => SetValue(SourceInfoSProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoSPeak
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoSPeakProperty);
            set => SetValue(SourceInfoSPeakProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoI
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoIProperty);
            set => SetValue(SourceInfoIProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoRangeMin
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoRangeMinProperty);
            set => SetValue(SourceInfoRangeMinProperty, value);
        }

        public List<SingleMeterBarInfo> SourceInfoRangeMax
        {
            get => (List<SingleMeterBarInfo>)GetValue(SourceInfoRangeMaxProperty);
            set => SetValue(SourceInfoRangeMaxProperty, value);
        }

        #endregion Source info

        public MeterDisplayType ScaleType
        {
            get => (MeterDisplayType)GetValue(ScaleTypeProperty);
            set => SetValue(ScaleTypeProperty, value);
        }

        public double[] ScaleTextLabelValues
        {
            get => (double[])GetValue(ScaleTextLabelValuesProperty);
            set => SetValue(ScaleTextLabelValuesProperty, value);
        }

        public double[] ScaleLineMarkerValues
        {
            get => (double[])GetValue(ScaleLineMarkerValuesProperty);
            set => SetValue(ScaleLineMarkerValuesProperty, value);
        }

        public double RelativeToDisplayOffset
        {
            get => (double)GetValue(RelativeToDisplayOffsetProperty);
            set => SetValue(RelativeToDisplayOffsetProperty, value);
        }

        public double AbsoluteTarget
        {
            get => (double)GetValue(AbsoluteTargetProperty);
            set => SetValue(AbsoluteTargetProperty, value);
        }

        public double TargetVariance
        {
            get => (double)GetValue(TargetVarianceProperty);
            set => SetValue(TargetVarianceProperty, value);
        }

        public PositionRelativeToTarget PositionRelativeToTargetI
        {
            get => (PositionRelativeToTarget)GetValue(PositionRelativeToTargetIProperty);
            set => SetValue(PositionRelativeToTargetIProperty, value);
        }

        public double PeakLevelLineHeight
        {
            get => (double)GetValue(PeakLevelLineHeightProperty);
            set => SetValue(PeakLevelLineHeightProperty, value);
        }

        public double LevelLineHeight
        {
            get => (double)GetValue(LevelLineHeightProperty);
            set => SetValue(LevelLineHeightProperty, value);
        }

        public bool IsOverloadedM
        {
            get => (bool)GetValue(IsOverloadedMProperty);
            set => SetValue(IsOverloadedMProperty, value);
        }

        public bool IsOverloadedS
        {
            get => (bool)GetValue(IsOverloadedSProperty);
            set => SetValue(IsOverloadedSProperty, value);
        }

        public bool IsOverloadedI
        {
            get => (bool)GetValue(IsOverloadedIProperty);
            set => SetValue(IsOverloadedIProperty, value);
        }

        #endregion Properties

        #region Helper methods

        /// <summary>
        /// RangeMin is set up as the mirror of the others: a NullValue of +140 instead of -140, and
        /// Min instead of Max when combining slots. Both range ends use PickMostSevere conversion;
        /// every other quantity uses UseRawValue.
        /// </summary>
        private static MeteredValue MakeDefaultMeteredValue(LoudnessValue which)
        {
            return new MeteredValue
            {
                NullValue = which == LoudnessValue.RangeMin ? 140d : -140d,
                ConversionMethod = (which == LoudnessValue.RangeMin || which == LoudnessValue.RangeMax) ?
                    MeteredValue.SlotValueConversionMethod.PickMostSevere : MeteredValue.SlotValueConversionMethod.UseRawValue,
                CombinationMethod = which == LoudnessValue.RangeMin ? MeteredValue.MultiSlotCombinationMethod.Min : MeteredValue.MultiSlotCombinationMethod.Max
            };
        }

        /// <summary>
        /// Maps a key to its SourceInfo list; returns null only for a value outside the seven
        /// members.
        /// </summary>
        private List<SingleMeterBarInfo> GetSourceInfo(LoudnessValue which)
        {
            switch (which)
            {
                case LoudnessValue.M: return SourceInfoM;
                case LoudnessValue.MPeak: return SourceInfoMPeak;
                case LoudnessValue.S: return SourceInfoS;
                case LoudnessValue.SPeak: return SourceInfoSPeak;
                case LoudnessValue.I: return SourceInfoI;
                case LoudnessValue.RangeMin: return SourceInfoRangeMin;
                case LoudnessValue.RangeMax: return SourceInfoRangeMax;
                default: return null;
            }
        }

        /// <summary>
        /// The row height is set before the target band, matching the order used in
        /// OnRenderSizeChanged.
        /// </summary>
        private void UpdateScaleLayout()
        {
            UpdateTargetRowHeight();
            UpdateTargetRange();
        }

        private void UpdateTargetRowHeight()
        {
            // The row below the target takes the DP height of the fill at 0 on the current scale.
            // For example, a fill of 0.75 on a 200 DP bar row gives 150 DP. The result is 0 until
            // layout has given meterBarRow a height, and it is redone on each size change.
            belowTargetRow.Height = new GridLength(GetHeightForFill(MeterTableScale.GetMeterFill(0d, ScaleType)));
        }

        /// <summary>
        /// Call when the target changes position.
        /// </summary>
        private void UpdateTargetOffset()
        {
            // Applies the same target to every quantity, including the range ends and the peaks.
            foreach (var value in m_values.Values)
            {
                value.Offset = AbsoluteTarget;
            }
        }

        private void UpdateSourceInfo(LoudnessValue which)
        {
            // A null or empty list leaves the value with no MeterInfo; otherwise only the first
            // entry is used. The value is reset and the display redrawn immediately instead of
            // waiting for the next tick.
            var maybeValue = m_values[which];
            var meterInfo = GetSourceInfo(which);
            maybeValue.MeterInfo = meterInfo != null && meterInfo.Count > 0 ? meterInfo[0] : null;
            maybeValue.Reset();

            UpdateIndicators();
        }

        /// <summary>
        /// Returns the height in DP of the specified normalized value within the control (the total height is the height of <see cref="meterBarRow" />).
        /// </summary>
        private double GetHeightForFill(double value)
        {
            // Truncate the meter bar to the nearest whole DP value
            return Math.Floor(value * meterBarRow.ActualHeight);
        }

        /// <summary>
        /// Returns the normalized (0.0 to 1.0) meter fill, based on the specified value
        /// </summary>
        private double GetMeterFill(LoudnessValue which)
        {
            // Reads the MeteredValue's current Value, so it reflects the last Refresh or Reset,
            // not the live slot.
            return MeterTableScale.GetMeterFill(m_values[which].Value, ScaleType);
        }

        /// <summary>
        /// Returns the height in DP for the level bar for the specified value.
        /// The value is expected to be in meter units and is internally translated to a meter fill value between 0.0 and 1.0
        /// </summary>
        private double GetLevelHeight(LoudnessValue which)
        {
            return GetHeightForFill(GetMeterFill(which));
        }

        /// <summary>
        /// Example: with an actual height of 200, fill(+TargetVariance) = 0.8 and
        /// fill(-TargetVariance) = 0.7, Top = 200 - 160 = 40 and Bottom = 140 - 1 = 139, so the
        /// rectangle covers 139 to 160 DP above the bottom.
        /// </summary>
        private void UpdateTargetRange()
        {
            // There are two positions that needs to be calculated here: top and bottom.
            // Both will be stored directly in m_rangeBarMargin, as only the Top and Bottom properties are used.
            // These two properties are used to offset the bar from the top and bottom respectively.

            m_rangeBarMargin.Top =
                    meterBarRow.ActualHeight -
                    GetHeightForFill(
                            MeterTableScale.GetMeterFill(TargetVariance, ScaleType));
            // Keeps Top within 0 to the bar height, so a variance beyond the scale cannot push the
            // margin negative or past the bar.
            m_rangeBarMargin.Top = RangeLimitHelper.RangeLimit(m_rangeBarMargin.Top, 0d, meterBarRow.ActualHeight);

            // Subtract 1 for the bottom so the too-high is inside the 'too-high' zone when the target is set to min value
            m_rangeBarMargin.Bottom =
                GetHeightForFill(
                    MeterTableScale.GetMeterFill(-TargetVariance, ScaleType)) - 1;
            // The same clamp applies to Bottom. Without it, a fill of 0 would give -1 from the
            // subtraction above.
            m_rangeBarMargin.Bottom = RangeLimitHelper.RangeLimit(m_rangeBarMargin.Bottom, 0d, meterBarRow.ActualHeight);

            targetRangeRectangle.Margin = m_rangeBarMargin;
        }

        /// <summary>
        /// The range bar is sized by its margins: Bottom is the RangeMin level and Top is the space
        /// left above the RangeMax level. For example, with a 200 DP row, RangeMin fill 0.3 and
        /// RangeMax fill 0.6, Bottom = 60 and Top = floor(0.4 × 200) = 80. Unlike the target band,
        /// these margins are not clamped.
        /// </summary>
        private void UpdateLoudnessRange()
        {
            loudnessRangeBar.Margin = new Thickness {
                    Bottom = GetLevelHeight(LoudnessValue.RangeMin),
                    Top = GetHeightForFill(1d - GetMeterFill(LoudnessValue.RangeMax))
            };
        }

        /// <summary>
        /// Places a line of LevelLineHeight so its top edge sits at the value's level. The line is
        /// clipped or hidden near either end of the bar, and the method returns true when the line
        /// reaches the top zone. Example with thickness 3 and height 200: a level of 1 gives Bottom
        /// -2, which draws a 1 DP line at the bottom edge; a level of 200 gives Bottom 197, which
        /// takes the top branch and reports overload.
        /// </summary>
        private bool UpdateLevelLine(ref Thickness margin, LoudnessValue which, FrameworkElement lineRect)
        {
            margin.Bottom = GetLevelHeight(which) - LevelLineHeight;
            var height = Math.Floor(meterBarRow.ActualHeight);

            var hasOverload = false;

            // When overload is true, don't display so it doesn't blink

            // Too small
            if (margin.Bottom < -LevelLineHeight)
            {
                // The whole line would fall below the bar, so it is hidden and parked at the
                // bottom.
                lineRect.Height = 0d;
                margin.Bottom = 0d;
            }

            // Too big
            else if (margin.Bottom >= height)
            {
                // The line starts at or above the top, so it is hidden and the overload flag
                // carries the signal instead.
                lineRect.Height = 0d;
                margin.Bottom = 0d;

                hasOverload = true;
            }

            // Partialy no display at the bottom
            else if (margin.Bottom < 0d)
            {
                // Only the upper part fits: a Bottom of -2 with thickness 3 leaves a 1 DP line at
                // margin 0.
                lineRect.Height = LevelLineHeight + margin.Bottom;
                margin.Bottom = 0d;
            }

            // Partialy no dislay at the top
            else if (margin.Bottom >= height - LevelLineHeight)
            {
                // The line is cut to the part that this formula leaves; Bottom keeps its computed
                // value.
                lineRect.Height = LevelLineHeight - (height - margin.Bottom);

                hasOverload = true;
            }
            else if (!lineRect.Height.Equals(LevelLineHeight))
            {
                // Restores full thickness after an earlier clipped or hidden state.
                lineRect.Height = LevelLineHeight;
            }

            // The margin is written back in every branch, so a hidden line also has its Bottom
            // reset to 0.
            lineRect.Margin = margin;

            return hasOverload;
        }

        /// <summary>
        /// Same idea as UpdateLevelLine for the thinner peak line, but a level below the line's
        /// thickness is clamped to Bottom 0 and stays fully visible instead of being clipped or
        /// hidden.
        /// </summary>
        private bool UpdatePeakLevelLine(ref Thickness margin, LoudnessValue which, FrameworkElement lineRect)
        {
            margin.Bottom = GetLevelHeight(which) - PeakLevelLineHeight;
            var height = Math.Floor(meterBarRow.ActualHeight);

            var hasOverload = false;

            if (margin.Bottom < 0d)
            {
                margin.Bottom = 0d;
            }

            // When overload is true, don't display so it doesn't blink
            if (margin.Bottom >= height)
            {
                // As with the level line, a peak at or over the top is hidden and reported only
                // through the returned flag.
                lineRect.Height = 0d;
                margin.Bottom = 0d;

                hasOverload = true;
            }

            // Partialy no dislay at the top
            else if (margin.Bottom >= height - PeakLevelLineHeight)
            {
                // The peak line is cut as it enters the top zone, and overload is reported.
                lineRect.Height = PeakLevelLineHeight - (height - margin.Bottom);

                hasOverload = true;
            }
            else if (!lineRect.Height.Equals(PeakLevelLineHeight))
            {
                lineRect.Height = PeakLevelLineHeight;
            }

            // The new margin, including any Bottom clamped to 0, is applied to the element.
            lineRect.Margin = margin;

            return hasOverload;
        }

        /// <summary>
        /// Recomputes every visual element from the current MeteredValue values; it does not
        /// refresh the values. It is called from Loaded, Refresh and every source change.
        /// </summary>
        private void UpdateIndicators()
        {
            UpdateLoudnessRange();

            // Main meter
            mainLevelBar.Height = RangeLimitHelper.RangeLimit(GetLevelHeight(LoudnessValue.M), 0d, meterBarRow.ActualHeight);

            // Short meter
            UpdateLevelLine(ref m_levelMarginS, LoudnessValue.S, levelLineS);

            // Integrated meter
            IsOverloadedI = UpdateLevelLine(ref m_levelMarginI, LoudnessValue.I, levelLineI);

            // Peak levels of the M and S meters
            IsOverloadedM = UpdatePeakLevelLine(ref m_peakLevelMarginM, LoudnessValue.MPeak, peakLineM);
            IsOverloadedS = UpdatePeakLevelLine(ref m_peakLevelMarginS, LoudnessValue.SPeak, peakLineS);

            // Both edges of the band count as Within. With TargetVariance 1, a value of -1 is
            // Within, -1.01 is Below and 1.01 is Above.
            PositionRelativeToTargetI =
                m_values[LoudnessValue.I].Value < -TargetVariance ? PositionRelativeToTarget.Below :
                    m_values[LoudnessValue.I].Value <= TargetVariance ? PositionRelativeToTarget.Within :
                            PositionRelativeToTarget.Above;
        }

        #endregion Helper methods

        #region Event handlers

        /// <summary>
        /// Runs on each timer tick. Hidden instances skip both the value refresh and the redraw, so
        /// their MeteredValues are not advanced while hidden.
        /// </summary>
        private void Refresh(object sender, EventArgs e)
        {
            if (!IsVisible) return;

            foreach (var value in m_values.Values)
            {
                // Every quantity is refreshed before any drawing, so the bars and lines in one
                // update all come from the same tick.
                value.Refresh();
            }

            UpdateIndicators();
        }

        /// <summary>
        /// All DP positions derive from meterBarRow.ActualHeight, so the target row and band are
        /// recomputed here. The level bars follow on the next update.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            UpdateTargetRowHeight();
            UpdateTargetRange();

            // Passes the bar row height and the combined label rows to the scale, so its marks
            // line up with the bar and the labels below it.
            meterScale.MeterBarHeight = meterBarRow.ActualHeight;
            meterScale.ExtentBelowMeterBar = labelRow.ActualHeight +
                        labelSpacingRow.ActualHeight;
        }

        /// <summary>
        /// Starts each load from reset values and draws once before the first tick.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var value in m_values.Values)
            {
                value.Reset();
            }

            UpdateIndicators();

            if (s_refreshTimer != null)
            {
                // Removing before adding keeps the handler attached once even if Loaded fires more
                // than once.
                s_refreshTimer.Tick -= Refresh;
                s_refreshTimer.Tick += Refresh;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Detaches so the shared timer stops calling this instance after it leaves the
                // tree.
                s_refreshTimer.Tick -= Refresh;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Always detaches first and reattaches only while visible, so toggling visibility
            // never adds a second handler.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= Refresh;
                if (IsVisible)
                {
                    s_refreshTimer.Tick += Refresh;
                }
            }
        }

        #endregion Event handlers
    }
}
