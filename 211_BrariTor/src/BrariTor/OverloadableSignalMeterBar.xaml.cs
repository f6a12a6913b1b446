/*
 * Drives one animated signal-level bar with an optional peak-hold marker and two overload
 * indicators, fed by the meter entries at index BarNo of the SingleMeterBars list. A single static
 * DispatcherTimer is shared by every instance. Each loaded, visible control hooks its Tick
 * handler, which reads raw and peak values for its entries, converts them to dB and moves the
 * displayed level toward the strongest one by a time-scaled step. Every tick, bars-list change and
 * resize ends in UpdateDisplay, which redraws the cover rectangles, the peak marker and the
 * overload flags from the shared fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.WpfCustomControls;

namespace BrariTor
{
    /// <summary>
    /// A single signal meter with smooth animation that can also show a single peak hold meter and an overload indicator.
    /// </summary>
    internal partial class OverloadableSignalMeterBar
    {
        #region Private Fields

        /// <summary>
        /// Cached copy of BarNo so MeterInfo and the list-changed handler can check the index
        /// without reading the dependency property.
        /// </summary>
        private int barNo;
        /// <summary>
        /// Private copy of SingleMeterBars, refilled on each list change, so later edits to the
        /// bound list don't change which entries are read.
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        private const MeterDisplayType DisplayType = MeterDisplayType.SignalMeterBar;

        /// <summary>
        /// Scale limits in dB converted to linear amplitude, 10^(dB/20), so raw readings can be
        /// clamped before the log; for example -40 dB gives 0.01.
        /// </summary>
        private readonly double minMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(DisplayType, null));
        private readonly double maxMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(DisplayType, null));
        /// <summary>
        /// Floor level in dB used for the first display, for missing or non-positive readings, and
        /// as the start of every maximum search.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;
        private double meterFill;
        private double fillHeight;
        /// <summary>
        /// Height in device units of the part of the bar hidden by the covers; UpdateMeterFill only
        /// writes the covers when this value changes.
        /// </summary>
        private double coverHeight;
        private double displayDbVal = InitDisplayDbVal;      // display by meter
        private double peakDbVal = InitDisplayDbVal;          // peak
        private bool overload0dB;                            //  display for overload
        private bool overload6dB;
        private bool showPeakHold = true;
        /// <summary>
        /// Shared by all instances of this class; created by the first constructor and left
        /// running, with each control adding or removing only its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Stopwatch ticks of the previous refresh; the gap sets how far the level may move on this
        /// tick.
        /// </summary>
        private long lastUpdateTimestamp;
        /// <summary>
        /// Stopwatch ticks of the most recent reading at or above 6 dB; the 6 dB indicator is held
        /// from this moment.
        /// </summary>
        private long overload6dBTimestamp;
        private Thickness peakMargin = new Thickness(2, 0, 2, 0);
        /// <summary>
        /// Lower and upper grid heights, read on resize; the bar is drawn as two stacked rectangles
        /// split at lowerHeight.
        /// </summary>
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;

        #endregion

        #region Construction, Dependency properties

        public OverloadableSignalMeterBar()
        {
            InitializeComponent();

            // Only the first instance creates the timer, so every bar refreshes on the same tick
            // at the MeterUpdateMs interval.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        public static readonly DependencyProperty BarNoProperty
            = DependencyProperty.Register(nameof(BarNo), typeof(int), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Entry group for this bar, or null when BarNo is negative or past the end of the copied
        /// list; the tick then decays the bar to the floor.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barNo >= 0 && barNo < meterBars.Count)
                {
                    return meterBars[barNo];
                }

                return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;
            // A new index reruns the list handler so visibility and the starting level follow the
            // new position.
            meter.barNo = meter.BarNo;
            if (meter.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty
            = DependencyProperty.Register(nameof(SingleMeterBars), typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;

            // The copy is cleared first, so a null list leaves no stale entries behind while the
            // control is collapsed.
            meter.meterBars.Clear();
            if (meter.SingleMeterBars == null)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            meter.meterBars.AddRange(meter.SingleMeterBars.ToArray());
            // The control collapses whenever the index does not fit the new list. It becomes
            // visible again when the list is set once more or the index comes to fit.
            if (meter.barNo < 0 || meter.barNo >= meter.meterBars.Count)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            // With zero, the 6 dB hold is measured from timestamp zero, so a finite hold has
            // normally run out by the next tick that reads below 6 dB.
            meter.overload6dBTimestamp = 0;      // make sure overload is updated
            meter.displayDbVal = InitDisplayDbVal; // start from minimum level
            meter.UpdateDisplay();
            meter.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public static readonly DependencyProperty Overload0dBProperty
            = DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Read-only to callers; UpdateOverloadIndicators writes it with SetValue on every redraw
        /// so bindings can follow the 0 dB state.
        /// </summary>
        public bool Overload0dB
        {
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        public static readonly DependencyProperty Overload6dBProperty
            = DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar), new UIPropertyMetadata(false));

        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        public static readonly DependencyProperty PeakHoldVisibilityProperty
            = DependencyProperty.Register(nameof(PeakHoldVisibility), typeof(Visibility), typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverloadableSignalMeterBar)source;
            // The flag is read by UpdatePeakHold; turning it off stops marker updates but leaves
            // the marker at its last place.
            meter.showPeakHold = (meter.PeakHoldVisibility == Visibility.Visible);
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// Setting this writes the animated level directly; the next tick moves on from that value
        /// toward the measured level.
        /// </summary>
        public double DbLevel
        {
            get { return displayDbVal; }
            set { displayDbVal = value; }
        }

        // bar height will change if window is resized
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Both grid heights are read again because a resize changes where the lower and upper
            // rectangles meet.
            lowerHeight = LowerGrid.ActualHeight;
            upperHeight = UpperGrid.ActualHeight;
            totalHeight = lowerHeight + upperHeight;
            UpdateDisplay();
        }
        #endregion

        #region User code

        /// <summary>
        /// Called when the meter must be refreshed.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Both start at the floor and only rise through Math.Max, so the strongest entry wins
            // and an empty entry list leaves the floor.
            double displayVal = InitDisplayDbVal;    // display value
            double strongestPeak = InitDisplayDbVal;    // strongest peak
            if (MeterInfo != null && IsVisible)
            {
                // Clear overload flag
                overload0dB = false;

                // Get signal value
                foreach (var meterEntry in MeterInfo.MeterEntries)
                {
                    // Index 0 of the result is the raw value and index 1 the peak, both as linear
                    // amplitudes.
                    var valueResult = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
                    // NaN or non-positive values map to the floor, since Log10 of zero or less is
                    // not finite; others are clamped to the scale, then converted with 20·log10,
                    // e.g. 0.5 gives about -6.02 dB.
                    double val = double.IsNaN(valueResult[0]) || valueResult[0] <= 0
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(valueResult[0], minMeterValue, maxMeterValue));

                    double valPeak = double.IsNaN(valueResult[1]) || valueResult[1] <= 0
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(valueResult[1]);

                    displayVal = Math.Max(displayVal, val);
                    strongestPeak = Math.Max(strongestPeak, valPeak);

                    // Once one entry reports overload, the remaining entries are not asked, but
                    // their levels are still read.
                    if (!overload0dB)
                    {
                        overload0dB = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            long timestamp = Stopwatch.GetTimestamp();
            // Elapsed seconds since the previous tick; before the first tick lastUpdateTimestamp
            // is zero, so this spans the whole Stopwatch count and the clamp below limits the step
            // to the gap.
            double elapsedSinceUpdate = (timestamp - lastUpdateTimestamp) / (double)Stopwatch.Frequency;
            lastUpdateTimestamp = timestamp;

            // Quick approach to new value
            bool increase = displayVal >= displayDbVal;
            // The scale returns a rate that depends on direction and current level; multiplying by
            // elapsed seconds makes the motion independent of timer jitter.
            double delta = MeterTableScale.GetScaledDeltaDb(increase, displayDbVal, DisplayType, null, null, null);

            delta *= elapsedSinceUpdate;

            // The clamps stop the level at its target: rising from -43 toward -10 with a 5 dB step
            // gives -38, and falling with a -8 dB step toward a -3 dB gap stops after -3.
            if (increase)
            {
                // We do not want to add more than delta to the current display level
                delta = Math.Min(delta, displayVal - displayDbVal);
            }
            else
            {
                // In decrease use the smallest delta
                delta = Math.Max(delta, displayVal - displayDbVal);
            }

            // Now add delta to display value
            displayDbVal += delta;

            // Update peak
            peakDbVal = Math.Max(strongestPeak, displayDbVal);

            // Overload?
            if (displayVal >= 6.0)
            {
                // Each tick at or above 6 dB restarts the hold period.
                overload6dB = true;
                overload6dBTimestamp = timestamp;
            }
            else
            {
                if (overload6dB)
                {
                    // A pseudo-infinite hold setting is replaced by int.MaxValue seconds, so the
                    // indicator stays on until reset.
                    var holdForever = PRIRORA.NetworkTypes.Constants.RealValueConstants.IsPseudoInfinity(Singleton<MeterSettings>.Instance.OverloadHoldDuration);

                    // Display clip since some time
                    if (timestamp - overload6dBTimestamp > Stopwatch.Frequency * (holdForever ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                    {
                        // The hold is compared in Stopwatch ticks: hold seconds times Frequency.
                        overload6dB = false;
                    }
                }
            }

            // Redrawn on every tick, even when nothing is measured, so the bar keeps decaying
            // toward the floor.
            UpdateDisplay();
        }

        private void UpdateMeterFill()
        {
            // Fill is the level's fraction of the bar, 0 at the bottom and 1 at the top.
            meterFill = MeterTableScale.GetMeterFill(displayDbVal, DisplayType);

            // Calculate display fill height

            // Fill = 1  -> nFillHeight = iTotalHeight
            // Fill = 0  -> nFillHeight = 0
            fillHeight = meterFill * totalHeight;

            // Capped one unit below the full height and floored at zero, so the cover height ends
            // up between 1 and totalHeight.
            if (fillHeight > totalHeight - 1.0)
            {
                fillHeight = totalHeight - 1.0;
            }

            if (fillHeight < 0.0)
            {
                fillHeight = 0.0;
            }

            // Rounded up to whole units so small level changes don't rewrite the covers every
            // tick.
            double val = Math.Ceiling(totalHeight - fillHeight);

            // Example: with totalHeight 200, upperHeight 60 and fill 0.5, the cover is 100, so the
            // upper rectangle is fully covered at 60 and the lower one by 40.
            if (val != coverHeight)
            {
                // Has changed
                coverHeight = val;

                // we need to check if filling is be done on one rectangle or two
                if (coverHeight > upperHeight)
                {
                    UpperCover.Value = upperHeight;
                    LowerCover.Value = (coverHeight - upperHeight);
                }
                else
                {
                    UpperCover.Value = coverHeight;
                    LowerCover.Value = 0.0;
                }
            }
        }

        private void UpdatePeakHold()
        {
            if (showPeakHold)
            {
                // Marker offset from the bottom of the bar; the peak was set to at least the
                // displayed level, so the marker never sits below the bar top.
                double myPeak = (MeterTableScale.GetMeterFill(peakDbVal, DisplayType) * totalHeight) - 1.0; // display peak hold for strongest meter

                if (myPeak < 0.0)
                {
                    myPeak = 0.0;
                }

                // Calc and update peak
                if (myPeak <= lowerHeight - 1.0)
                {
                    // Example: with totalHeight 200 and lowerHeight 140, fill 0.3 gives 59, so the
                    // lower marker gets bottom margin 59; fill 0.9 gives 179, so the upper marker
                    // gets 39.
                    if (peakMargin.Bottom != myPeak)
                    {
                        // Only one marker is opaque at a time; the other is made transparent
                        // instead of moved.
                        UpperPeakHold.Opacity = 0.0;
                        LowerPeakHold.Opacity = 1.0;
                        peakMargin.Bottom = myPeak;
                        LowerPeakHold.Margin = peakMargin;
                    }
                }
                else if (peakMargin.Bottom != myPeak - lowerHeight)
                {
                    // Margin is a struct copy, so the edited peakMargin is assigned back to the
                    // marker to take effect.
                    UpperPeakHold.Opacity = 1.0;
                    LowerPeakHold.Opacity = 0.0;
                    peakMargin.Bottom = myPeak - lowerHeight;
                    UpperPeakHold.Margin = peakMargin;
                }
            }
        }

        private void UpdateOverloadIndicators()
        {
            // Overload 0dB
            if (overload0dB)
            {
                // Visibility is only written when it differs, and Hidden keeps the indicator's
                // layout space, so the bar doesn't shift.
                if (Overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    Overload0dBIndicator.Visibility = Visibility.Visible;
                    Overload0dBFrame.Visibility = Visibility.Visible;
                }
            }
            else if (Overload0dBIndicator.Visibility != Visibility.Hidden)
            {
                Overload0dBIndicator.Visibility = Visibility.Hidden;
                Overload0dBFrame.Visibility = Visibility.Hidden;
            }

            // Written every redraw, so the public property always matches the last tick's overload
            // flag.
            SetValue(Overload0dBProperty, overload0dB);

            // Overload 6dB
            if (overload6dB)
            {
                if (Overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    Overload6dBIndicator.Visibility = Visibility.Visible;
                    Overload6dBFrame.Visibility = Visibility.Visible;
                }
            }
            else if (Overload6dBIndicator.Visibility != Visibility.Hidden)
            {
                Overload6dBIndicator.Visibility = Visibility.Hidden;
                Overload6dBFrame.Visibility = Visibility.Hidden;
            }

            SetValue(Overload6dBProperty, overload6dB);
        }

        /// <summary>
        /// Order matters only in that all three steps read the fields set by the last tick, list
        /// change or resize.
        /// </summary>
        private void UpdateDisplay()
        {
            // visualize
            UpdateMeterFill();

            // Hide/Show peakhold
            UpdatePeakHold();

            // Hide/Show overload indicators
            UpdateOverloadIndicators();
        }

        #endregion

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A control that is loaded while hidden neither resets nor subscribes here;
            // OnVisibilityChanged hooks it once it becomes visible.
            if (IsVisible)
            {
                displayDbVal = InitDisplayDbVal; // display by meter
                peakDbVal = InitDisplayDbVal;     // peak
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Removing only this instance's handler keeps the shared timer running for the other
            // bars.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Called if this control is shown or hidden.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // An immediate refresh draws the current level at once instead of waiting for the
                // next timer interval.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                }
            }
        }
    }
}
