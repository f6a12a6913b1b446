using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverviewSignalMeterBar.xaml
    /// </summary>
    internal partial class OverviewSignalMeterBar : UserControl
    {

        #region Dependency Properties

        /// <summary>
        /// Identifies the BarNo dependency property.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(
                "BarNo",
                typeof(int),
                typeof(OverviewSignalMeterBar),
                new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Identifies the SingleMeterBars dependency property.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                "SingleMeterBars",
                typeof(List<SingleMeterBarInfo>),
                typeof(OverviewSignalMeterBar),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Identifies the LargeScale dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register(
                "LargeScale",
                typeof(bool),
                typeof(OverviewSignalMeterBar),
                new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// Identifies the Overload dependency property.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty =
            DependencyProperty.Register(
                "Overload",
                typeof(bool),
                typeof(OverviewSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets the meter info of the current bar.
        /// </summary>
        /// <value>The meter info.</value>
        private SingleMeterBarInfo MeterInfo
        {
            // Returns null when the bar number falls outside the copied list, including the
            // default of -1.
            get
            {
                if (barNo >= 0 && barNo < barsList.Count)
                    return barsList[barNo];
                else
                    return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewSignalMeterBar meterBar = (OverviewSignalMeterBar)source;
            // The value is cached in a field so the per-tick MeterInfo lookup avoids reading the
            // dependency property.
            meterBar.barNo = meterBar.BarNo;
            if (meterBar.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        /// <summary>
        /// Gets or sets the bar no.
        /// </summary>
        /// <value>The bar no.</value>
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewSignalMeterBar meterBar = (OverviewSignalMeterBar)source;

            // The bar keeps its own copy of the given list. Later edits to the bound list take
            // effect only when the property is set again.
            meterBar.barsList.Clear();
            if (meterBar.SingleMeterBars == null)
            {
                meterBar.Visibility = Visibility.Hidden;
                return;
            }

            meterBar.barsList.AddRange(meterBar.SingleMeterBars.ToArray());

            // BarNo is checked here, and a later BarNo change re-runs this check.
            if (meterBar.barNo < 0 || meterBar.barNo >= meterBar.barsList.Count)
            {
                meterBar.Visibility = Visibility.Hidden;
                return;
            }

            meterBar.lastRefreshTime = 0;
            meterBar.shownDb = -43;// use init value

            meterBar.CheckVisibilityAndRefreshTimer();

            meterBar.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Gets or sets the single meter bars.
        /// </summary>
        /// <value>The single meter bars.</value>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverviewSignalMeterBar meterBar = (OverviewSignalMeterBar)source;
            meterBar.SetMeterBarScaleParams();
            meterBar.CheckVisibilityAndRefreshTimer();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [large scale].
        /// </summary>
        /// <value><c>true</c> if [large scale]; otherwise, <c>false</c>.</value>
        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OverviewSignalMeterBar"/> is overload.
        /// </summary>
        /// <value><c>true</c> if overload; otherwise, <c>false</c>.</value>
        public bool Overload
        {
            get { return (bool)GetValue(OverloadProperty); }
        }

        /// <summary>
        /// Identifies the ShowOverload dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register(
                "ShowOverload",
                typeof(bool),
                typeof(OverviewSignalMeterBar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [show overload].
        /// </summary>
        /// <value><c>true</c> if [show overload]; otherwise, <c>false</c>.</value>
        public bool ShowOverload
        {
            get { return (bool)GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }

        #endregion Dependency Properties

        private const double InitDisplayDbVal = -43d;

        private static DispatcherTimer refreshTimer;

        private MeterDisplayType displayType;

        private int barNo;

        private List<SingleMeterBarInfo> barsList = new List<SingleMeterBarInfo>();

        double minPos, maxPos;

        double barHeight;

        double barShow;

        long lastRefreshTime;

        long lastSampleTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewSignalMeterBar"/> class.
        /// </summary>
        public OverviewSignalMeterBar()
        {
            // Scale limits and the display type are set before the visual tree exists, so any
            // early size change already has valid scale values.
            SetMeterBarScaleParams();
            InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // One timer is shared by all bars and created by the first instance. Each bar
            // subscribes on load and unsubscribes on unload, so only loaded bars are ticked.
            if (refreshTimer == null)
            {
                refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true,
                };
            }
        }

        /// <summary>
        /// The currently displayed level in dB.
        /// </summary>
        private double shownDb = InitDisplayDbVal;

        /// <summary>
        /// Sets the meter bar scale params.
        /// </summary>
        private void SetMeterBarScaleParams()
        {
            // The display type is always Vu here. A LargeScale change only re-runs this setup and
            // refreshes the view.
            displayType = MeterDisplayType.Vu;

            // Scale limits are converted from dB to linear amplitude with 10^(dB/20). For example,
            // -40 dB gives 0.01 and 0 dB gives 1.0.
            minPos = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(displayType));
            maxPos = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(displayType));
        }


        /// <summary>
        /// Called when [render size changed].
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The bar height is taken from the border that hosts the rectangle, and all fill
            // values are scaled by it.
            barHeight = meterBorder.ActualHeight;
            CheckVisibilityAndRefreshTimer();
        }

        private bool overload;

        private void CheckVisibilityAndRefreshTimer()
        {
            CheckAndRefreshView();
            CheckAndRefreshOverload();
        }
        /// <summary>
        /// Handles the Tick event of the refreshTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // The peak starts at the floor. With no meter info, or while hidden, the bar eases
            // back down to the floor.
            double maxDb = InitDisplayDbVal;

            overload = false;

            if (MeterInfo != null
                && IsVisible)
            {
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double rawValue = MeterSlots.GetRawMeterValue(meterEntry);
                    double amp;

                    // The log of zero, a negative number or NaN is undefined, so such readings
                    // count as the initial floor level.
                    if (double.IsNaN(rawValue) || rawValue <= 0)
                    {
                        amp = InitDisplayDbVal;
                    }
                    else
                    {
                        // The raw value is a linear amplitude. It is clamped to the scale's linear
                        // range before converting to dB, so the result stays between the scale's
                        // minimum and maximum dB.
                        amp = 20.0 * Math.Log10(
                            RangeLimitHelper.RangeLimit<double>(rawValue, minPos, maxPos));
                    }

                    maxDb = Math.Max(maxDb, amp);

                    // Once one entry reports overload, the remaining entries are not queried for
                    // it. Their levels still count toward the peak.
                    if (!overload)
                    {
                        overload = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }


            long newTimestamp = Stopwatch.GetTimestamp();
            // Elapsed time is in seconds, taken from Stopwatch ticks divided by ticks per second.
            double timeDiff = (double)(newTimestamp - lastSampleTime) / (double)Stopwatch.Frequency;
            lastSampleTime = newTimestamp;


            // Attack when the new peak is at or above the shown level, release otherwise. The step
            // from GetScaledDeltaDb is a rate per second, so it is multiplied by the elapsed
            // seconds. It is then clamped so the bar never passes the target. For example, shown
            // -20 dB, peak -10 dB, a rate of 60 dB/s and 0.05 s elapsed give a 3 dB step to -17
            // dB. A peak of -18.5 dB would cap the step at 1.5 dB.
            bool attack = maxDb >= shownDb;
            double scaledDelta = MeterTableScale.GetScaledDeltaDb(attack, shownDb, displayType);
            scaledDelta = scaledDelta * timeDiff;
            if (attack)
                scaledDelta = Math.Min(scaledDelta, maxDb - shownDb);
            else
                scaledDelta = Math.Max(scaledDelta, maxDb - shownDb);

            shownDb += scaledDelta;

            CheckVisibilityAndRefreshTimer();
        }

        /// <summary>
        /// Checks the and refresh view.
        /// </summary>
        private void CheckAndRefreshView()
        {
            double fill = MeterTableScale.GetMeterFill(shownDb, displayType) * barHeight;
            // The fill is kept between 0 and one pixel less than the bar height, so the empty part
            // always covers at least one pixel.
            fill = Math.Min(fill, barHeight - 1.0);
            fill = Math.Max(fill, 0.0);
            // meterRect receives the empty height, rounded up. For example, a height of 100 with a
            // fill of 37.4 gives 63.
            double refreshBarHeight = Math.Ceiling(barHeight - fill);
            bool forceRefresh = false;
            if (refreshBarHeight != barShow)
            {
                barShow = refreshBarHeight;
                forceRefresh = true;
            }

            // The rectangle is written when the rounded height changes, and otherwise at most once
            // every 0.2 s.
            if (forceRefresh || Stopwatch.GetTimestamp() - lastRefreshTime > Stopwatch.Frequency * 0.2)
            {
                lastRefreshTime = Stopwatch.GetTimestamp();
                meterRect.Value = barShow;
            }
        }

        /// <summary>
        /// Checks and refresh overload.
        /// </summary>
        private void CheckAndRefreshOverload()
        {
            // Overload is reported only while ShowOverload is set. The property is written only on
            // a change, so bindings are not notified on every tick.
            bool final = ShowOverload && overload;
            if (Overload != final)
                SetValue(OverloadProperty, final);
        }


        /// <summary>
        /// Called when [unload].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void OnUnload(object sender, RoutedEventArgs e)
        {
            if (refreshTimer != null)
            {
                refreshTimer.Tick -= RefreshTimer_Tick;
            }
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void OnLoad(object sender, RoutedEventArgs e)
        {
            if (refreshTimer != null)
            {
                refreshTimer.Tick += RefreshTimer_Tick;
            }

            // Each load starts the bar from the floor level, so a reloaded bar rises from empty.
            shownDb = InitDisplayDbVal;
            lastSampleTime = Stopwatch.GetTimestamp();

            CheckVisibilityAndRefreshTimer();
        }
    }
}
