/*
 * Draws an output-scale meter split across a lower and an upper grid, with a peak-hold marker and
 * 0 dB and 6 dB overload indicators. A static DispatcherTimer, created by the first instance,
 * drives every subscribed bar. Each tick reads the level and peak for the entries of the selected
 * SingleMeterBarInfo, takes the maxima, and moves the displayed level toward the target. The step
 * comes from a MeterTableScale rate scaled by the real elapsed time. UpdateMeterBar then sizes the
 * masks, places the peak marker and toggles the overload indicators from the shared fields.
 * SingleMeterBars and BarNo choose the bar and hide the control when no valid selection exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib.Ranges;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Implements a bar meter with overload indicator, such as the output meter bar.
    /// </summary>
    internal partial class OverloadableSignalMeterBar : MeterBarControl
    {
        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(
                        MeterSettings.MeterUpdateMs),
                    IsEnabled = true,
                };
            }
        }

        /// <summary>
        /// Shared by all instances of this class and never stopped here. A bar receives ticks only
        /// while its handler is attached.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        private const MeterDisplayType DisplayType = MeterDisplayType.Out;
        /// <summary>
        /// Scale limits converted from dB to linear amplitude as 10^(dB/20); for example, -60 dB
        /// gives 0.001. They clamp raw levels before the logarithm.
        /// </summary>
        private readonly double minMeterLinearVal = Math.Pow(10.0, 0.05 *
            MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxMeterLinearVal = Math.Pow(10.0, 0.05 *
            MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// Serves as the start level and as the floor of each tick's target, so displayDbVal never
        /// goes below it.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        private int barNo;

        private double displayDbVal = InitDisplayDbVal;  // the meter's bar's level (dB)
        private double peakHoldDbVal = InitDisplayDbVal;

        // The displayed meter bar fill
        private double meterFill = 0.0;
        
        private double barLength;
        private double maskLength = 0.0;

        private bool isOverload0dB;  // whether that meter has overload
        private bool isOverload6dB;
        private bool showPeakHold = true;

        /// <summary>
        /// Stopwatch ticks of the previous tick. It starts at 0, so the first tick sees a very
        /// large elapsed time and the level jumps straight to its target.
        /// </summary>
        private long lastTimestamp;
        /// <summary>
        /// Stopwatch ticks of the last tick at or above 6 dB; the hold time is measured from here.
        /// </summary>
        private long overload6dBTimestamp = 0;

        // The maximum mask length in pixels
        private double maxMaskLength = 0;

        // Height of the lower bar section
        private double lowerBarHeight = 0;

        /// <summary>
        /// Height of the upper bar section
        /// </summary>
        private double upperBarHeight = 0;

        /// <summary>
        /// Thickness is a struct, so Bottom is changed on this copy and the whole value is then
        /// assigned to the marker's Margin.
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        // Order must not be changed because it corresponds to
        // the indices given by BarNo
        private readonly List<SingleMeterBarInfo> singleMeterBars = new List<SingleMeterBarInfo>();

        #region Dependency Properties

        // Bar to display (used to index singleMeterBars)
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(nameof(BarNo), typeof(int), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private SingleMeterBarInfo MeterInfo =>
            barNo >= 0 && barNo < singleMeterBars.Count
                ? singleMeterBars[barNo]
                : null;

        private static void OnBarNoPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = (OverloadableSignalMeterBar)source;
            // Re-runs the list handler so the new index is validated, visibility updated and the
            // level reset. That handler reads only the source, so passing the BarNo event args
            // does not matter.
            obj.barNo = obj.BarNo;
            if (obj.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get => (int)GetValue(BarNoProperty);
            set => SetValue(BarNoProperty, value);
        }

        // List of single meter bars to use when computing meter bar sizes
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(nameof(SingleMeterBars), typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = (OverloadableSignalMeterBar)source;

            // The bound list is copied, so later edits to it have no effect until the property is
            // set again.
            obj.singleMeterBars.Clear();

            if (obj.SingleMeterBars == null)
            {
                obj.Visibility = Visibility.Hidden;
                return;
            }

            obj.singleMeterBars.AddRange(obj.SingleMeterBars.ToArray());

            if (obj.barNo < 0 || obj.barNo >= obj.singleMeterBars.Count)
            {
                obj.Visibility = Visibility.Hidden;
                return;
            }
            // Clears the hold timestamp and restarts the level at the floor, but isOverload6dB
            // stays set. With the timestamp at 0, it clears on the next tick below 6 dB unless the
            // hold is infinite.
            obj.overload6dBTimestamp = 0;
            obj.displayDbVal = InitDisplayDbVal;

            obj.UpdateMeterBar();
            obj.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get => (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            set => SetValue(SingleMeterBarsProperty, value);
        }

        // Whether to show 0dB overload indicator: true - Yes, false - No
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register(nameof(Overload0dB), typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The wrapper only reads. UpdateOverloadIndicator writes the value on every redraw.
        /// </summary>
        public bool Overload0dB => (bool)GetValue(Overload0dBProperty);

        // Whether to show 6dB overload indicator: true - Yes, false - No
        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register(nameof(Overload6dB), typeof(bool), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        public bool Overload6dB => (bool)GetValue(Overload6dBProperty);

        // Whether to show peak hold bar or not
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(nameof(PeakHoldVisibility), typeof(Visibility), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        private static void OnPeakHoldVisibilityChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var obj = (OverloadableSignalMeterBar)source;

            // Cached so UpdatePeakHoldIndicator checks a field rather than the property on every
            // tick.
            obj.showPeakHold = obj.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get => (Visibility)GetValue(PeakHoldVisibilityProperty);
            set => SetValue(PeakHoldVisibilityProperty, value);
        }

        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The total mask length spans both grids, since the coloured bar runs through the
            // lower grid and then the upper one.
            lowerBarHeight = lowerBarGrid.ActualHeight;
            upperBarHeight = upperBarGrid.ActualHeight;
            maxMaskLength = lowerBarHeight + upperBarHeight;

            UpdateMeterBar();
        }

        private void s_refreshTimer_Tick(Object sender, EventArgs e)
        {
            var meterDbVal1 = InitDisplayDbVal;
            var pHoldDbVal1 = InitDisplayDbVal;

            if (MeterInfo != null && this.IsVisible)
            {
                // Reset only for a visible, selected bar. Otherwise the previous 0 dB state is
                // kept while the level falls to the floor.
                isOverload0dB = false;
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    // Find the maximum meter value
                    var meterAndPHold = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

                    // Convert linear to dB
                    double meterDbVal;
                    // A non-positive or NaN level reads as the floor. Other levels are clamped to
                    // the scale's linear range, so meterDbVal stays within the output scale's
                    // MinScaleVal..MaxScaleVal.
                    if (Double.IsNaN(meterAndPHold[0]) || meterAndPHold[0] <= 0)
                        meterDbVal = InitDisplayDbVal;
                    else
                        meterDbVal = 20 * Math.Log10(
                            RangeLimitHelper.RangeLimit(meterAndPHold[0],
                                minMeterLinearVal, maxMeterLinearVal));

                    // Convert linear to dB
                    double pHoldDbVal;
                    // Unlike the level, the peak is not clamped to the scale range.
                    if (Double.IsNaN(meterAndPHold[1]) || meterAndPHold[1] <= 0)
                        pHoldDbVal = InitDisplayDbVal;
                    else
                        pHoldDbVal = 20 * Math.Log10(
                            meterAndPHold[1]);

                    meterDbVal1 = Math.Max(meterDbVal1, meterDbVal);
                    pHoldDbVal1 = Math.Max(pHoldDbVal1, pHoldDbVal);

                    // Any entry reporting overload lights the 0 dB indicator; once it is set,
                    // later entries are not queried.
                    if (!isOverload0dB)
                        isOverload0dB = MeterSlots.GetMeterOverload(meterEntry);
                }
            }

            var nowCounter = Stopwatch.GetTimestamp();

            // Seconds since the previous tick, found by dividing Stopwatch ticks by ticks per
            // second.
            var timeElapsedSinceLastUpdate
                = (double)(nowCounter - lastTimestamp)
                / (double)Stopwatch.Frequency;

            lastTimestamp = nowCounter;

            // An equal target counts as rising, and the clamp below then turns the step into zero.
            var isRising = meterDbVal1 >= displayDbVal;
            var deltaDb = MeterTableScale.GetScaledDeltaDb(
                isRising, displayDbVal, DisplayType, null, null);
            deltaDb *= timeElapsedSinceLastUpdate;

            // The clamp stops the level at the target instead of passing it. For example, a
            // display of -20 dB, a target of -18 dB and a scaled step of 3 dB give a step of
            // min(3, 2) = 2 dB.
            if (isRising)
                deltaDb = Math.Min(deltaDb, meterDbVal1 - displayDbVal);
            else
                deltaDb = Math.Max(deltaDb, meterDbVal1 - displayDbVal);

            displayDbVal += deltaDb;
            // The marker never sits below the current bar level.
            peakHoldDbVal = Math.Max(pHoldDbVal1, displayDbVal);

            // Update 6dB overload indicator
            if (meterDbVal1 >= 6.0)
            {
                // The level was clamped to the scale maximum, so this triggers only when the
                // output scale's MaxScaleVal is at least 6 dB. Each tick at or above 6 dB restarts
                // the hold.
                isOverload6dB = true;
                overload6dBTimestamp = nowCounter;
            }
            else if (isOverload6dB)
            {
                // A hold setting of exactly 61 seconds means hold forever, expressed as
                // int.MaxValue seconds so the limit is never reached in practice.
                bool isInfinity = MeterSettings.Instance.OverloadHoldDuration == 61.0;

                var elapsedTicks
                    = nowCounter - overload6dBTimestamp;

                // For example, a 2 s hold clears the indicator on the first tick more than 2 s
                // after the last tick at or above 6 dB.
                if (elapsedTicks > Stopwatch.Frequency *
                    (isInfinity ? 0x7fffffff
                        : MeterSettings.Instance.OverloadHoldDuration))
                {
                    isOverload6dB = false;
                }
            }

            UpdateMeterBar();
        }

        private void UpdateMeterIndicatorLength()
        {
            // Compute the bar level in pixels
            meterFill = MeterTableScale.GetMeterFill(
                displayDbVal, DisplayType);

            // Pixel length of the coloured bar across both grids, clamped so at least one pixel of
            // mask remains. Ceiling then rounds the mask up to whole pixels.
            barLength = meterFill * maxMaskLength;

            // Make sure 0 <= barLength <= maxMaskLength - 1

            if (barLength > maxMaskLength - 1)
                barLength = maxMaskLength - 1;
            if (barLength < 0)
                barLength = 0;

            // The length is the mask length on top of the colored bar
            var meterLength = Math.Ceiling(maxMaskLength - barLength);

            // Masks are written only when the length changes, covering the upper grid first and
            // spilling into the lower one. With upper 20 and lower 100, a fill of 0.5 gives mask
            // 60, which splits into upper 20 and lower 40. A fill of 0.9 gives mask 12, which
            // splits into upper 12 and lower 0.
            if (meterLength != maskLength)
            {
                maskLength = meterLength;

                if (maskLength > upperBarHeight)
                {
                    upperBarMask.Value = upperBarHeight;
                    lowerBarMask.Value = maskLength - upperBarHeight;
                }
                else
                {
                    upperBarMask.Value = maskLength;
                    lowerBarMask.Value = 0;
                }
            }
        }

        private void UpdatePeakHoldIndicator()
        {
            // When peak hold is not shown, the marker elements keep their last opacity and margin.
            if (showPeakHold)
            {
                // Marker height in pixels above the bottom: one less than the scaled length, never
                // below 0, and on the same fill scale as the bar.
                var foreverInfoDelay = MeterTableScale.GetMeterFill(
                        peakHoldDbVal, DisplayType)
                    * maxMaskLength - 1;

                if (foreverInfoDelay < 0)
                    foreverInfoDelay = 0;

                // Heights up to lowerBarHeight - 1 use the lower marker with that bottom margin.
                // Higher ones use the upper marker offset by lowerBarHeight; for example, lower
                // 100 and height 110 give an upper margin of 10. The elements are touched only
                // when the margin changes.
                if (foreverInfoDelay <= lowerBarHeight - 1)
                {
                    // Make sure whole length is on the first bar
                    if (peakHoldMargin.Bottom != foreverInfoDelay)
                    {
                        upperPeakHold.Opacity = 0;
                        lowerPeakHold.Opacity = 1;
                        peakHoldMargin.Bottom = foreverInfoDelay;
                        lowerPeakHold.Margin = peakHoldMargin;
                    }
                }
                else
                {
                    // Make sure the entire length of the second bar is visible
                    if (peakHoldMargin.Bottom != foreverInfoDelay - lowerBarHeight)
                    {
                        upperPeakHold.Opacity = 1;
                        lowerPeakHold.Opacity = 0;
                        peakHoldMargin.Bottom = foreverInfoDelay - lowerBarHeight;
                        upperPeakHold.Margin = peakHoldMargin;
                    }
                }
            }
        }

        private void UpdateOverloadIndicator()
        {
            if (isOverload0dB)
            {
                // The indicator and its border are written only when their visibility differs from
                // the wanted state.
                if (overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    overload0dBIndicator.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload0dBIndicator.Visibility = Visibility.Hidden;
                    overload0dBBorder.Visibility = Visibility.Hidden;
                }
            }

            // Written on every redraw so the Overload0dB property follows the indicator.
            this.SetValue(Overload0dBProperty, isOverload0dB);

            if (isOverload6dB)
            {
                if (overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    overload6dBIndicator.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload6dBIndicator.Visibility = Visibility.Hidden;
                    overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload6dBProperty, isOverload6dB);
        }

        private void UpdateMeterBar()
        {
            UpdateMeterIndicatorLength();
            UpdatePeakHoldIndicator();
            UpdateOverloadIndicator();
        }

        //
        // Event handlers
        //
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Resets the level and the marker to the floor, so a reloaded bar starts empty
                // before ticks arrive.
                displayDbVal = InitDisplayDbVal;
                peakHoldDbVal = InitDisplayDbVal;

                UpdateMeterBar();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new System.EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // A newly created delegate still detaches the earlier one, because delegates compare
            // equal by target and method.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
        }

        private void OnVisibilityChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Runs one tick at once so a newly shown bar reflects the current level; the tick
                // handler does not use its event args. After a long hidden period the elapsed time
                // is large, so the level usually reaches its target in this step.
                s_refreshTimer_Tick(sender, null);

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new System.EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick -= new System.EventHandler(s_refreshTimer_Tick);
            }
        }
    }
}
