/*
 * Drives one overview level bar for the meter entries at index BarNo of SingleMeterBars, plus an
 * Overload flag that callers can bind to. A static DispatcherTimer shared by all instances calls
 * each loaded control's Tick handler. The handler reads raw values, converts them to dB and moves
 * the displayed level toward the strongest one by a time-scaled step. UpdateDisplay then positions
 * the single cover rectangle and sets Overload only when ShowOverload is on. SetScale fixes the
 * display type and the linear clamp limits used for every reading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverviewSignalMeterBar.xaml
    /// </summary>
    internal partial class OverviewSignalMeterBar
    {
        #region Private Fields

        /// <summary>
        /// Cached copy of BarNo so MeterInfo and the list-changed handler can check the index
        /// without reading the dependency property.
        /// </summary>
        private int barNo;
        private MeterDisplayType displayType;
        /// <summary>
        /// Linear amplitude limits, 10^(dB/20) of the scale ends, set by SetScale and used to clamp
        /// raw values before the log.
        /// </summary>
        private double minMeterValue;
        private double maxMeterValue;
        private const double InitDisplayDbVal = -61.0;
        private double displayDbVal = InitDisplayDbVal; // use -61.0 to provide known starting position. 
        /// <summary>
        /// Last cover height written, in whole device units; compared against each new value to
        /// skip redundant writes.
        /// </summary>
        private double meterPosition; // current meter position
        private bool overload;
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Stopwatch ticks of the last cover write; UpdateMeter forces a write once more than 0.2 s
        /// has passed.
        /// </summary>
        private long lastRenderTimestamp;
        private long lastUpdateTimestamp;
        private double totalHeight;
        /// <summary>
        /// Private copy of the bound list, refilled on each change, so later edits to the bound
        /// list don't affect which entries are read.
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        #endregion

        #region Construction, Dependency properties


        public OverviewSignalMeterBar()
        {
            // Init default scale type and data range
            this.SetScale(MeterDisplayType.ChannelLevelSso);
            // The scale is set before InitializeComponent, so the clamp limits exist before any
            // handler can run.
            this.InitializeComponent();

            // Suppress the anti-aliasing.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Set up the meter rendering timer
            if (s_refreshTimer == null)
            {
                // Only the first instance creates the timer; all bars refresh on the same tick at
                // the MeterUpdateMs interval.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        public static readonly DependencyProperty BarNoProperty
            = DependencyProperty.Register(nameof(BarNo), typeof(int), typeof(OverviewSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Null when BarNo is outside the copied list; the tick then lets the bar decay to the
        /// floor.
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
            var meter = (OverviewSignalMeterBar)source;
            meter.barNo = meter.BarNo;
            if (meter.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        public int BarNo
        {
            get { return (int)this.GetValue(BarNoProperty); }
            set { this.SetValue(BarNoProperty, value); }
        }



        public static readonly DependencyProperty ZoomModeProperty
            = DependencyProperty.Register(nameof(ZoomMode), typeof(bool), typeof(OverviewSignalMeterBar), new PropertyMetadata(false));

        public bool ZoomMode
        {
            get { return (bool)this.GetValue(ZoomModeProperty); }
            set { this.SetValue(ZoomModeProperty, value); }
        }

        public static readonly DependencyProperty SingleMeterBarsProperty
            = DependencyProperty.Register(nameof(SingleMeterBars), typeof(List<SingleMeterBarInfo>), typeof(OverviewSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// A null list or an index outside the new list collapses the control; setting the list
        /// again or a fitting BarNo makes it visible.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverviewSignalMeterBar)source;

            meter.meterBars.Clear();
            if (meter.SingleMeterBars == null)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            meter.meterBars.AddRange(meter.SingleMeterBars.ToArray());
            if (meter.barNo < 0 || meter.barNo >= meter.meterBars.Count)
            {
                meter.Visibility = Visibility.Collapsed;
                return;
            }

            // Zeroing the render time forces UpdateMeter to write the cover on the next update,
            // even if the position has not changed.
            meter.lastRenderTimestamp = 0;            // make sure overload is updated
            meter.displayDbVal = InitDisplayDbVal; // start from minimum level
            meter.UpdateDisplay();
            meter.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty); }
            set { this.SetValue(SingleMeterBarsProperty, value); }
        }

        public static readonly DependencyProperty LargeScaleProperty
            = DependencyProperty.Register(nameof(LargeScale), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false, OnLargeScaleChanged));

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meter = (OverviewSignalMeterBar)source;
            // Reapplies the scale and redraws so the clamp limits and bar position reflect the
            // current scale.
            meter.SetScale(MeterDisplayType.ChannelLevelSso);
            meter.UpdateDisplay();
        }

        public bool LargeScale
        {
            get { return (bool)this.GetValue(LargeScaleProperty); }
            set { this.SetValue(LargeScaleProperty, value); }
        }

        public static readonly DependencyProperty OverloadProperty
            = DependencyProperty.Register(nameof(Overload), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Read-only to callers; UpdateOverload writes it with SetValue whenever the shown state
        /// changes.
        /// </summary>
        public bool Overload
        {
            get { return (bool)this.GetValue(OverloadProperty); }
        }

        public static readonly DependencyProperty ShowOverloadProperty
            = DependencyProperty.Register(nameof(ShowOverload), typeof(bool), typeof(OverviewSignalMeterBar), new UIPropertyMetadata(false));

        public bool ShowOverload
        {
            get { return (bool)this.GetValue(ShowOverloadProperty); }
            set { this.SetValue(ShowOverloadProperty, value); }
        }

        private void SetScale(MeterDisplayType scaleType)
        {
            // Set the scale
            this.displayType = scaleType;

            // Example: a scale end of -60 dB gives a limit of 0.001.
            this.minMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(this.displayType));
            this.maxMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(this.displayType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.totalHeight = this.MeterBorder.ActualHeight;
            this.UpdateDisplay();
        }


        #endregion

        #region User code

        /// <summary>
        /// Called when the meter must be refreshed.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double meterVal = InitDisplayDbVal;    // display value

            // Cleared every tick, so Overload drops as soon as no entry reports overload or the
            // bar has no entries or is hidden.
            this.overload = false;

            // Get new meter value
            if (this.MeterInfo != null && this.IsVisible)
            {
                foreach (var meterEntry in this.MeterInfo.MeterEntries)
                {
                    var val = MeterSlots.GetRawMeterValue(meterEntry);

                    // NaN or non-positive readings map to the floor, since Log10 of zero or less
                    // is not finite; others are clamped and converted with 20·log10, e.g. 0.1
                    // gives -20 dB.
                    double dbVal = double.IsNaN(val) || val <= 0
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(val, this.minMeterValue, this.maxMeterValue));

                    // Starting at the floor and taking the maximum makes the strongest entry drive
                    // the bar; an empty entry list leaves the floor.
                    meterVal = Math.Max(meterVal, dbVal);

                    if (!this.overload)
                    {
                        this.overload = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            long timestamp = Stopwatch.GetTimestamp();
            // OnLoad sets the timestamp, so the first tick measures from the load.
            double elapsedSinceUpdate = (timestamp - this.lastUpdateTimestamp) / (double)Stopwatch.Frequency;
            this.lastUpdateTimestamp = timestamp;

            // Quick approach to new value
            bool increase = meterVal >= this.displayDbVal;
            // The rate depends on direction and current level; multiplying by elapsed seconds
            // makes the step independent of timer jitter.
            double delta = MeterTableScale.GetScaledDeltaDb(increase, this.displayDbVal, this.displayType);

            delta *= elapsedSinceUpdate;

            // The clamps end the step at the target: rising from -61 toward -20 with a 6 dB step
            // gives -55, and falling with a -10 dB step toward a -4 dB gap stops after -4.
            if (increase)
            {
                // We do not want more than delta to be added to the current display level
                delta = Math.Min(delta, meterVal - this.displayDbVal);
            }
            else
            {
                // In decrease use the smallest delta
                delta = Math.Max(delta, meterVal - this.displayDbVal);
            }

            // Now add delta to display value
            this.displayDbVal += delta;


            // Update meter and overload display
            this.UpdateDisplay();
        }

        private void UpdateMeter()
        {
            // Calculate display fill height
            double imgHeight = MeterTableScale.GetMeterFill(this.displayDbVal, this.displayType) * this.totalHeight;

            // Capped one unit below the full height and floored at zero, so the cover height ends
            // up between 1 and totalHeight.
            if (imgHeight > this.totalHeight - 1)
            {
                imgHeight = this.totalHeight - 1;
            }

            if (imgHeight < 0)
            {
                imgHeight = 0;
            }

            // Position on the canvas is from the top
            double val = Math.Ceiling(this.totalHeight - imgHeight);

            bool mustUpdate = false;

            // Did we see a difference?
            if (val != this.meterPosition)
            {
                // Value has changed
                this.meterPosition = val;
                mustUpdate = true;
            }

            // Besides real changes, the cover is rewritten at least every 0.2 s of updates even
            // when the position is unchanged.
            if (mustUpdate || Stopwatch.GetTimestamp() - this.lastRenderTimestamp > Stopwatch.Frequency * 0.2)
            {
                this.lastRenderTimestamp = Stopwatch.GetTimestamp();
                this.MeterCover.Value = this.meterPosition;
            }

        }

        private void UpdateOverload()
        {
            // ShowOverload gates the flag, so Overload stays false whatever the entries report
            // while it is off.
            bool on = this.ShowOverload && this.overload;
            // SetValue is only called on a change, so bindings aren't notified every tick.
            if (this.Overload != on)
            {
                this.SetValue(OverloadProperty, on);
            }
        }

        private void UpdateDisplay()
        {
            this.UpdateMeter();
            this.UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Each load adds this control's handler to the shared timer; OnUnload removes it
                // again.
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }

            // Make sure update calculation is executed
            this.displayDbVal = InitDisplayDbVal;
            this.lastUpdateTimestamp = Stopwatch.GetTimestamp();
            // An immediate redraw puts the cover at the floor position before the first tick.
            this.UpdateDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing only this instance's handler keeps the shared timer running for the
                // other bars.
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }


        #endregion
    }
}
