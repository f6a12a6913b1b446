using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class OverloadableSignalMeterBar
    {
        /// <summary>
        /// Map to meter info entries
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBarInfos = new List<SingleMeterBarInfo>();

        /// <summary>
        /// Display Type definition for meter - must match how meter entry was defined
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.AudioLufsPpm;

        /// <summary>
        /// Lowest displayable meter value in dB
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        /// <summary>
        /// Dependency property used to hold a Bar No
        /// NOTE: This must be set after construction to map to the single meter to be displayed!
        /// Negative means not in use
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(Int32), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));
        // barIndex - duplicate of BarNo
        private int barIndex;

        /// <summary>
        /// Called when Meter bar no was set
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar meterBarUserControl = (OverloadableSignalMeterBar)source;
            // Copies the value, then re-checks the range and visibility against the current meter info.
            meterBarUserControl.barIndex = meterBarUserControl.BarNo;
            OnSingleMeterBarsPropertyChanged(source, e);
        }

        /// <summary>
        /// Gets the meter information corresponding to the bar no
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Returns null when the index is negative, past the end, or the list is empty. The
                // tick and the redraw both depend on this.
                return ((barIndex >= 0) && (barIndex < meterBarInfos.Count)) ? meterBarInfos[barIndex] : null;
            }
        }

        /// <summary>
        /// The minimum digital RMS level for the system
        /// </summary>
        private readonly double minRmsLevel = Math.Pow(10.0, MeterTableScale.MinScaleVal(DisplayType) * 0.05);

        /// <summary>
        /// The maximum digital RMS level for the system
        /// </summary>
        private readonly double maxRmsLevel = Math.Pow(10.0, MeterTableScale.MaxScaleVal(DisplayType) * 0.05);

        /// <summary>
        /// Accumulated RMS level
        /// </summary>
        private double dbLevel = InitDisplayDbVal;  // NOTE: This must be init to NEGATIVE that lowest displayable meter value, so that Visibility property is correctly set via PeakMeterValue property.

        /// <summary>
        /// Current tmeter value in dB (RMS)
        /// </summary>
        public double DbLevel
        {
            get { return dbLevel; }
            set { dbLevel = value; }
        }

        /// <summary>
        /// Dependency property used to hold array of (per-channel) meter info values
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Called when SingleMeterBarsProperty was set 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar meterBarUserControl = (OverloadableSignalMeterBar)source;

            // Cleared before the null check, so assigning null leaves no meter info and MeterInfo
            // returns null.
            meterBarUserControl.meterBarInfos.Clear();

            if (meterBarUserControl.SingleMeterBars == null)
            {   
                // Nothing to do yet
                meterBarUserControl.Visibility = Visibility.Hidden;
                return;
            }

            // Update (local) meter info
            meterBarUserControl.meterBarInfos.AddRange(meterBarUserControl.SingleMeterBars.ToArray());

            // Make sure we got valid meter info for this meter
            if ((meterBarUserControl.barIndex < 0) || (meterBarUserControl.barIndex >= meterBarUserControl.meterBarInfos.Count))
            {
                // Hide meter
                meterBarUserControl.Visibility = Visibility.Hidden;
                return;
            }

            // Reset display
            meterBarUserControl.overdriveTimeStamp = 0;
            // The level starts at the display floor so that the next ticks rise from the bottom of
            // the scale.
            meterBarUserControl.dbLevel = InitDisplayDbVal;  // NOTE: This must be init to NEGATIVE that lowest displayable meter value, so that Visibility property is correctly set via PeakMeterValue property.
            meterBarUserControl.UpdateMeterDisplay();

            // Display meter bar (make sure it is visible)
            meterBarUserControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets ands sets a value that contains meter information for all audio channels that this bar control displays
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// Dependency Property to describe whether an 0dB overload has been detected
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Dependency Property to describe whether an 6dB overload has been detected
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty =
         DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets a value indicating whether an 0dB overload has been detected
        /// </summary>
        public bool Overload0dB
        {
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether an 6dB overload has been detected
        /// </summary>
        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        /// <summary>
        /// Boolean value used for peak meter (off/on) indication
        /// </summary>
        private bool showPeakHold = true;

        /// <summary>
        /// Called when peak meter (on/off) setting changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar meterBarUserControl = (OverloadableSignalMeterBar)source;
            // Only the flag changes here. While it is false, UpdatePeakHold leaves both markers as
            // they were.
            meterBarUserControl.showPeakHold = (meterBarUserControl.PeakHoldVisibility == Visibility.Visible);
        }

        /// <summary>
        /// Dependency Property which specifies whether peak meter is visible or not
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Gets or sets an vale that specifies whether peak meter is visible or not
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// Height of the lower meter section
        /// </summary>
        private double bottomHeight;

        /// <summary>
        /// Height of the upper meter section
        /// </summary>
        private double topHeight;

        /// <summary>
        /// Total meter height
        /// </summary>
        private double totalHeight;

        /// <summary>
        /// Notified when size of this element changed 
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            bottomHeight = bottomMeterGrid.ActualHeight;
            topHeight = topMeterGrid.ActualHeight;
            // The bar maps fill onto the sum of both sections, so both heights must be current
            // before any redraw.
            totalHeight = bottomHeight + topHeight;

            // Redrawn at once because pixel positions depend on the new heights.
            UpdateMeterDisplay();
        }

        /// <summary>
        /// Metering interval - updates meter display - must be static to ensure one timer on all meter bars
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Peak hold level in dB
        /// </summary>
        private double peakHoldDbLevel = InitDisplayDbVal;     // NOTE: This must be init to NEGATIVE that lowest displayable meter value, so that Visibility property is correctly set via PeakMeterValue property.

        /// <summary>
        /// Time stamp of the previous timer refresh
        /// </summary>
        private long lastTimeStamp;

        /// <summary>
        /// Time stamp of the last detected overdrive
        /// </summary>
        private long overdriveTimeStamp;

        /// <summary>
        /// Whether a 0dB overload is reported by the meter entries
        /// </summary>
        private bool meterOverload;

        /// <summary>
        /// Whether a 6dB overdrive is being held
        /// </summary>
        private bool isOverdriven;

        /// <summary>
        /// Invoked via timer to periodically refresh meter values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {   
            // Compute the maximum value for all audio channles handled by this meter bar
            double maxMeterDb = InitDisplayDbVal;  // This MUST be init to the meter "bottom" value so that meter bar visibility gets properly set for silence
            double maxPeakHoldDb = InitDisplayDbVal;
            if ((MeterInfo != null) && IsVisible)
            {
                // Reset per tick, so the 0 dB indicator follows the entries live and has no hold
                // time.
                meterOverload = false;
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    var values = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

                    // Convert raw value to dB
                    double meterValueDb;
                    // NaN, zero and negative raw values cannot go through Log10. They map to the
                    // display floor, which is also the start value of the maximum search, so they
                    // never win it.
                    if (double.IsNaN(values[0]) || (values[0] <= 0))  // Negative or zero value is -inf in dB, and -PPM Out in LUFS
                    {
                        meterValueDb = InitDisplayDbVal;    // Any ridiculously low value suffices (but less or equal to initial value of maxMeterDb since we are looking for maximums!)
                    }
                    else
                    {   
                        // Make sure we do not accidentally get infinity or NaN
                        meterValueDb = 20.0 * Math.Log10(values[0].RangeLimit(minRmsLevel, maxRmsLevel));
                    }

                    double peakHoldDb;
                    if (double.IsNaN(values[1]) || (values[1] <= 0))
                    {
                        peakHoldDb = InitDisplayDbVal;      // Any ridiculously low value suffices (but less or equal to initial value of maxPeakHoldDb since we are looking for maximums!)
                    }
                    else
                    {
                        // Unlike the RMS value, the peak value is not range-limited before
                        // conversion. For example, 0.5 gives 20*log10(0.5), about -6.02 dB.
                        peakHoldDb = 20.0 * Math.Log10(values[1]);
                    }

                    // Update meter "bar" interval
                    maxMeterDb = Math.Max(maxMeterDb, meterValueDb);
                    maxPeakHoldDb = Math.Max(maxPeakHoldDb, peakHoldDb);

                    // Update overload condition (if needed)
                    if (!meterOverload)
                    {   
                        // Once one entry reports an overload, the remaining entries are not
                        // queried this tick. The flag is only reset when meter info exists and the
                        // control is visible; otherwise it keeps its last value.
                        meterOverload = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            // Meter smoothing
            var currentTimeStamp = Stopwatch.GetTimestamp();

            // Elapsed time since the previous tick, in seconds, so the attack and release rates do
            // not depend on the timer interval. On the first tick lastTimeStamp is still 0, which
            // gives a very large delta. The clamps below keep that from overshooting the target.
            var deltaSeconds = (double)(currentTimeStamp - lastTimeStamp) / Stopwatch.Frequency;

            lastTimeStamp = currentTimeStamp;

            // Equal counts as rising, and the cap above then yields a step of 0, so the level
            // holds steady.
            bool isPeak = maxMeterDb >= dbLevel;

            // Get delta db based on display type
            double deltaDb = MeterTableScale.GetScaledDeltaDb(isPeak, dbLevel, DisplayType);

            // Apply delta - properly scaled based on computed delta time
            deltaDb *= deltaSeconds;

            // However make sure we do not move more than required to reach the current meter value
            if (isPeak)
            {
                // Rising: the step is capped at the remaining distance, so the bar stops at the
                // reading instead of passing it. For example, a level of -20, a target of -18 and
                // a step of +5 gives a step of +2.
                deltaDb = Math.Min(deltaDb, maxMeterDb - dbLevel);
            }
            else
            {
                // Falling: deltaDb is negative here, so Max caps the fall at the target. For
                // example, a level of -10, a target of -30 and a step of -8 keeps the step at -8,
                // while a step of -25 becomes -20.
                deltaDb = Math.Max(deltaDb, maxMeterDb - dbLevel);
            }

            // Compute the meter bar value
            dbLevel += deltaDb;

            // Compute the peak bar value
            peakHoldDbLevel = Math.Max(maxPeakHoldDb, dbLevel);

            // Determine if overload (if we are overloaded, we do not want to wait for delta from RMS, but use peak hold value - so no attack/decay is applied here!)
            if (maxMeterDb >= 6.0)
            {
                // Update overload state and value
                isOverdriven = true;
                // Each new reading at or above 6 dB restarts the hold time.
                overdriveTimeStamp = currentTimeStamp;
            }
            else if (isOverdriven)
            {
                // Determine if overload should expire
                bool isInfiniteOverloadHold = (MeterSettings.Instance.OverloadHoldDuration == 61.0);
                // The hold limit is in seconds, scaled by Stopwatch.Frequency into ticks. A
                // setting of exactly 61.0 is treated as a special value: the limit becomes
                // int.MaxValue seconds, so in practice the 6 dB indicator stays latched. Any other
                // value, for example 3.0, clears the latch once 3 s pass with no reading at or
                // above 6 dB.
                if ((currentTimeStamp - overdriveTimeStamp) > (Stopwatch.Frequency * (isInfiniteOverloadHold ? int.MaxValue : MeterSettings.Instance.OverloadHoldDuration)))
                {
                    isOverdriven = false;
                }
            }

            UpdateMeterDisplay();
        }

        /// <summary>
        /// Current meter fill value (percent)
        /// </summary>
        private double meterFill;

        /// <summary>
        /// Current meter bar height
        /// </summary>
        private double meterBarPosition;

        /// <summary>
        /// Current meter mask position
        /// </summary>
        private double maskPosition;

        /// <summary>
        /// Gets the (scaled) meter bar width based on meter bar value
        /// </summary>
        private void UpdateMeterBar()
        {
            // Compute the fill value (percent) of the meter bar range [0, 1]
            meterFill = MeterTableScale.GetMeterFill(dbLevel, DisplayType);

            // Compute the meter bar height based on computed fill value
            meterBarPosition = meterFill * totalHeight;

            // Make sure width does not overflow allocated meter width allocated
            if (meterBarPosition > (totalHeight - 1))
            {
                // Keeps at least one pixel masked at full scale.
                meterBarPosition = totalHeight - 1;
            }

            // Make sure width is clamped
            if (meterBarPosition < 0)
            {
                meterBarPosition = 0;
            }

            // Rounded up to whole pixels, so small dB changes that do not move the mask by a pixel
            // skip the update below. For example, a total of 200 and a fill of 0.5 give a bar of
            // 100 and a mask of 100 from the top.
            var currPositionClamped = Math.Ceiling(totalHeight - meterBarPosition);

            // Determine whether meter visibility needs to be changed
            if (currPositionClamped != maskPosition)
            {
                maskPosition = currPositionClamped;

                // Apply meter mask positioning AND make sure we properly "stitch" foreground and bottom mask so that bottom mask does not "overlap" slider (when over-driven)
                if (maskPosition > topHeight)
                {
                    // The mask is deeper than the top section: the top is fully covered and the
                    // rest spills into the bottom. For example, a top of 40 and a mask of 70 give
                    // a top of 40 and a bottom of 30.
                    topMeterMask.Value = topHeight;
                    bottomMeterMask.Value = maskPosition - topHeight;
                }
                else
                {
                    // The mask lies entirely within the top section, so the bottom mask must be
                    // zero.
                    topMeterMask.Value = maskPosition;
                    bottomMeterMask.Value = 0.0;
                }
            }
        }

        /// <summary>
        /// Margin applied to the peak hold marker
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Gets clamped position to apply to meter bar
        /// </summary>
        private void UpdatePeakHold()
        {
            if (showPeakHold)
            {   
                // Compute the peak hold position
                double peakHoldPosition = MeterTableScale.GetMeterFill(peakHoldDbLevel, DisplayType) * totalHeight - 1;
                if (peakHoldPosition < 0)
                {
                    peakHoldPosition = 0;
                }

                // Only one of the two markers is shown at a time, chosen by the section that holds
                // the position. The margin is then relative to that section's own bottom.
                if (peakHoldPosition <= (bottomHeight - 1))
                {
                    if (peakHoldMargin.Bottom != peakHoldPosition)
                    {
                        topPeakHold.Opacity = 0;
                        bottomPeakHold.Opacity = 1;
                        peakHoldMargin.Bottom = peakHoldPosition;
                        bottomPeakHold.Margin = peakHoldMargin;
                    }

                }
                else
                {
                    if (peakHoldMargin.Bottom != (peakHoldPosition - bottomHeight))
                    {
                        topPeakHold.Opacity = 1;
                        bottomPeakHold.Opacity = 0;
                        // For example, a bottom section of 100 and a position of 130 place the top
                        // marker 30 pixels above the top section's lower edge.
                        peakHoldMargin.Bottom = peakHoldPosition - bottomHeight;
                        topPeakHold.Margin = peakHoldMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Modifies (foreground) color based on meter content and overload state
        /// </summary>
        private void UpdateOverloadIndicators()
        {
            // Update visibility of overload indication icon
            if (meterOverload)
            {
                if (overloadRectangle.Visibility != Visibility.Visible)
                {
                    overloadRectangle.Visibility = Visibility.Visible;
                    overloadBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overloadRectangle.Visibility != Visibility.Hidden)
                {
                    overloadRectangle.Visibility = Visibility.Hidden;
                    overloadBorder.Visibility = Visibility.Hidden;
                }
            }

            // Kept in sync every redraw so the read-only public properties reflect the indicators.
            this.SetValue(Overload0dBProperty, meterOverload);

            // Update visibility of overdrive indication icon
            if (isOverdriven)
            {
                if (overdriveRectangle.Visibility != Visibility.Visible)
                {
                    overdriveRectangle.Visibility = Visibility.Visible;
                    overdriveBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overdriveRectangle.Visibility != Visibility.Hidden)
                {
                    overdriveRectangle.Visibility = Visibility.Hidden;
                    overdriveBorder.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload6dBProperty, isOverdriven);
        }

        /// <summary>
        /// Updates meter bar controls
        /// </summary>
        private void UpdateMeterDisplay()
        {
            UpdateMeterBar();
            UpdatePeakHold();
            UpdateOverloadIndicators();
        }
        
        /// <summary>
        /// Called when control is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                // The level and peak restart from the floor each time the control loads.
                dbLevel = InitDisplayDbVal;
                peakHoldDbLevel = InitDisplayDbVal;

                UpdateMeterDisplay();

                // Register event handler with the shared timer
                if (s_refreshTimer != null)
                {
                    // The timer is shared by all bars, so each bar adds its own handler while
                    // loaded.
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Called when control is unloaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Unregister event handler
            if (s_refreshTimer != null)
            {
                // Detaching the handler stops the shared timer from driving a bar that has been
                // unloaded.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Called when control becomes (in-) visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Refreshes at once on becoming visible instead of waiting for the next timer
                // tick. The tick does not use its arguments, so null is passed.
                s_refreshTimer_Tick(sender, null);

                // Register event handler with the shared timer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else
            {
                // Unregister event handler
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                }
            }
        }
    }
}
