/*
 * A meter bar control that selects one SingleMeterBarInfo from SingleMeterBars by BarNo and, on a
 * timer shared by all instances of the class, reads two calibrated values per entry through
 * PrintStub. Element 0 drives a smoothed kFlatRMS level, and element 1 drives a peak-hold marker.
 * The bar is split into lowerBar and upperBar, and the unlit length is given to upperBarMask first
 * and then to lowerBarMask. Overload0dB follows DisconnectAspect, while Overload6dB latches when
 * the target reaches 6 dB and clears after a hold time taken from AllocateAction. The tick handler
 * is attached on load while visible and switched on and off by visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for WindowTypeServerLayout.xaml
    /// </summary>
    internal partial class WindowTypeServerLayout
    {
        /// <summary>
        /// Only the first instance creates the timer, and it starts at once. This static field
        /// belongs to this class alone.
        /// </summary>
        public WindowTypeServerLayout()
        {
            this.InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(EmulatorContextServerLayout.firstLockAndsyncObjectCache),
                    IsEnabled = true
                };
            }
        }

        /// <summary>
        /// The default of -1 selects no bar, so ticks read no data until a valid index is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),

            typeof(WindowTypeServerLayout),
            new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<SingleMeterBarInfo>),

            typeof(WindowTypeServerLayout),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// The public wrapper has only a getter, and UpdateOverloadIndicators writes it on every
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register(
            "Overload0dB",
            typeof(bool),
            typeof(WindowTypeServerLayout),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register(
            "Overload6dB",
            typeof(bool),

            typeof(WindowTypeServerLayout),
            new UIPropertyMetadata(false));

        /// <summary>
        /// The default of Visible matches the initial showPeakHold of true, and the callback keeps
        /// the two in step.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(
            "PeakHoldVisibility",
            typeof(Visibility),

            typeof(WindowTypeServerLayout),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// This snapshot is copied when SingleMeterBars is assigned, so later changes inside the
        /// bound list are not seen until the property is set again.
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        //Variables related to RMS or Peak level.
        private const MeterDisplayType DisplayType = MeterDisplayType.kFlatRMS;

        /// <summary>
        /// Linear bound, 10^(0.05·dB), fixed for kFlatRMS and passed to EnablePane together with
        /// element 0 of each reading.
        /// </summary>
        private readonly double minLevel =
            Math.Pow(10, 0.05 * MeterSlots.ImageScopeServerLayout.QuoteAddin(MeterDisplayType.kFlatRMS));

        private readonly double maxLevel =
            Math.Pow(10, 0.05 * MeterSlots.ImageScopeServerLayout.ProcessTextFile(MeterDisplayType.kFlatRMS));

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barIndex >= 0 && this.barIndex < this.meterBars.Count)
                {
                    return this.meterBars[this.barIndex];
                }

                return null;
            }
        }
        /// <summary>
        /// Only the index is recorded here. Visibility and the level reset follow only from
        /// assigning SingleMeterBars, while ticks use the new index at once through MeterInfo.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            WindowTypeServerLayout meterBar = (WindowTypeServerLayout)source;
            meterBar.barIndex = meterBar.BarNo;
        }

        public int BarNo
        {
            get
            {
                return (int)this.GetValue(BarNoProperty);
            }
            set
            {
                this.SetValue(BarNoProperty, value);
            }
        }
        /// <summary>
        /// The control is hidden when the list is null or barIndex falls outside it. Otherwise the
        /// 6 dB hold timer and the level are reset, the bar is redrawn and then shown.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            WindowTypeServerLayout brariTorScreensOverloadableSignalMeterBar =
                (WindowTypeServerLayout)source;
            brariTorScreensOverloadableSignalMeterBar.meterBars.Clear();
            if (brariTorScreensOverloadableSignalMeterBar.SingleMeterBars == null)
            {
                brariTorScreensOverloadableSignalMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            brariTorScreensOverloadableSignalMeterBar.meterBars.AddRange(
                brariTorScreensOverloadableSignalMeterBar.SingleMeterBars.ToArray());
            if (brariTorScreensOverloadableSignalMeterBar.barIndex < 0

                || brariTorScreensOverloadableSignalMeterBar.barIndex
                >= brariTorScreensOverloadableSignalMeterBar.meterBars.Count)
            {
                brariTorScreensOverloadableSignalMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            // Counting the hold from zero means a latched 6 dB flag normally expires on the next
            // tick below 6 dB, unless the hold is the int.MaxValue case.
            brariTorScreensOverloadableSignalMeterBar.overload6dBTimestamp = 0;
            brariTorScreensOverloadableSignalMeterBar.displayDbLevel = InitDisplayDbVal;
            brariTorScreensOverloadableSignalMeterBar.UpdateDisplay();
            brariTorScreensOverloadableSignalMeterBar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty);
            }
            set
            {
                this.SetValue(SingleMeterBarsProperty, value);
            }
        }

        public bool Overload0dB
        {
            get
            {
                return (bool)this.GetValue(Overload0dBProperty);
            }
        }

        public bool Overload6dB
        {
            get
            {
                return (bool)this.GetValue(Overload6dBProperty);
            }
        }
        /// <summary>
        /// Mirrors the property into showPeakHold, which UpdatePeakHold checks. Hiding the marker
        /// stops it from moving but leaves its opacity as it was.
        /// </summary>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            WindowTypeServerLayout brariTorScreensOverloadableSignalMeterBar =
                (WindowTypeServerLayout)source;
            brariTorScreensOverloadableSignalMeterBar.showPeakHold =
                brariTorScreensOverloadableSignalMeterBar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get
            {
                return (Visibility)this.GetValue(PeakHoldVisibilityProperty);
            }
            set
            {
                this.SetValue(PeakHoldVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Get/set the displaying dB level.
        /// </summary>
        public double DbLevel
        {
            get
            {
                return this.displayDbLevel;
            }
            // A value written here becomes the starting point that the next tick eases from. The
            // bar is not redrawn until that tick.
            set
            {
                this.displayDbLevel = value;
            }
        }

        /// <summary>
        /// Arrange the control after applying its margin
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The section heights are cached because every level ratio is scaled by their sum, and
            // the split between the two masks depends on upperBarHeight.
            this.lowerBarHeight = this.lowerBar.ActualHeight;
            this.upperBarHeight = this.upperBar.ActualHeight;
            this.totalBarHeight = this.lowerBarHeight + this.upperBarHeight;
            this.UpdateDisplay();
        }

        /// <summary>
        /// This floor is used as the level for NaN or non-positive readings and as the reset value
        /// for both levels.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDbLevel = InitDisplayDbVal;
            double maxPeakDbLevel = InitDisplayDbVal;

            // The 0 dB flag is cleared only when there is data to read. While the control has no
            // bar or is hidden, the previous flag is kept, and the target falls to the floor.
            if (this.MeterInfo != null && this.IsVisible)
            {
                this.isOverload0dB = false;
                foreach (MeterEntry meterEntry in this.MeterInfo.MeterEntries)
                {
                    // Both elements are read, so PrintStub must return at least two values.
                    double[] calibratedValue = MeterSlots.AspectLayoutServerLayout.PrintStub(meterEntry);

                    double dbLevel;
                    if (double.IsNaN(calibratedValue[0]) || calibratedValue[0] <= 0)
                    {
                        dbLevel = InitDisplayDbVal;
                    }
                    else
                    {
                        dbLevel =
                            20
                            * Math.Log10(
                                AspectStreamServerLayout.EnablePane(
                                    calibratedValue[0],
                                    this.minLevel,
                                    this.maxLevel));
                    }

                    double peakDbLevel;
                    if (double.IsNaN(calibratedValue[1]) || calibratedValue[1] <= 0)
                    {
                        peakDbLevel = InitDisplayDbVal;
                    }
                    else
                    {
                        // The peak value goes straight to dB without the EnablePane step applied
                        // to element 0.
                        peakDbLevel = 20 * Math.Log10(calibratedValue[1]);
                    }

                    maxDbLevel = Math.Max(maxDbLevel, dbLevel);
                    maxPeakDbLevel = Math.Max(maxPeakDbLevel, peakDbLevel);
                    // Once one entry has reported overload, DisconnectAspect is not called for the
                    // rest of this tick.
                    if (!this.isOverload0dB)
                    {
                        this.isOverload0dB =
                            MeterSlots.AspectLayoutServerLayout.DisconnectAspect(meterEntry);
                    }
                }
            }

            {
                //Smooth the motion
                long timestamp = Stopwatch.GetTimestamp();
                // The first tick after construction sees a large interval because
                // lastTickTimestamp starts at 0, so the clamps below can take the display straight
                // to the target.
                double elapsedTimeInSecond =
                   (timestamp - this.lastTickTimestamp) / (double)Stopwatch.Frequency;
                this.lastTickTimestamp = timestamp;

                bool isRising = maxDbLevel >= this.displayDbLevel;
                double changingRate = MeterSlots.ImageScopeServerLayout.CloseFunction(isRising, this.displayDbLevel, MeterDisplayType.kFlatRMS);

                changingRate *= elapsedTimeInSecond;

                // Min when rising and Max when falling stop the step from passing the target. For
                // example, with the display at -30, the target at -10 and a step of 25 dB, the
                // step is cut to 20 and the display lands on -10.
                if (isRising)
                {
                    changingRate = Math.Min(changingRate, maxDbLevel - this.displayDbLevel);
                }
                else
                {
                    changingRate = Math.Max(changingRate, maxDbLevel - this.displayDbLevel);
                }

                this.displayDbLevel += changingRate;

                // The marker is recomputed on each tick instead of being held. It is this tick's
                // highest peak, but never below the smoothed bar. For example, a peak of -8 with
                // the bar at -12 gives -8, and no data with the bar at -20 gives -20.
                this.peakHoldDbLevel = Math.Max(maxPeakDbLevel, this.displayDbLevel);

                //Peak hold
                if (maxDbLevel >= 6)
                {
                    // Each tick at or above 6 dB latches the flag again and restarts the hold.
                    this.isOverload6dB = true;
                    this.overload6dBTimestamp = timestamp;
                }
                else
                    if (this.isOverload6dB)
                    {
                        // When AllocateAction equals 61, the hold is int.MaxValue seconds.
                        // Otherwise it is AllocateAction seconds, so a value of 3 clears the flag
                        // on the first tick more than 3 s after the last 6 dB tick.
                        bool isForever =
                            Singleton<EmulatorContextServerLayout>.Instance.AllocateAction == 61;
                        if (timestamp - this.overload6dBTimestamp
                            > Stopwatch.Frequency
                            * (isForever ? int.MaxValue : Singleton<EmulatorContextServerLayout>.Instance.AllocateAction))
                        {
                            this.isOverload6dB = false;
                        }
                    }

                this.UpdateDisplay();
            }
        }

        /// <summary>
        /// ExitPlugin's ratio times the total height gives the lit length, which is clamped to [0,
        /// total-1]. The rounded-up remainder is given to the upper mask first. For example, with
        /// an upper height of 20 and a lower height of 80, a ratio of 0.5 gives a mask of 50, split
        /// into 20 upper and 30 lower, while 0.9 gives a mask of 10, split into 10 upper and 0
        /// lower.
        /// </summary>
        private void UpdateLevelBar()
        {
            
            //Dislay the bar at fixed size by shrink the bar rectangle
            this.levelRatio = MeterSlots.ImageScopeServerLayout.ExitPlugin(this.displayDbLevel, MeterDisplayType.kFlatRMS);

            this.levelPosition = this.levelRatio * this.totalBarHeight;
            if (this.levelPosition > this.totalBarHeight - 1)
            {
                this.levelPosition = this.totalBarHeight - 1;
            }

            if (this.levelPosition < 0)
            {
                this.levelPosition = 0;
            }

            //Limit the length to integer to avoid anti-aliasing rendering
            double newMaskLength = Math.Ceiling(this.totalBarHeight - this.levelPosition);
            // The masks are written only when the rounded length changes.
            if (newMaskLength != this.maskLength)
            {
                this.maskLength = newMaskLength;
                if (this.maskLength > this.upperBarHeight)
                {
                    //Dislay the background rectangle for the boundary effect
                    this.upperBarMask.Value = this.upperBarHeight;
                    this.lowerBarMask.Value = this.maskLength - this.upperBarHeight;
                }
                else
                {
                    this.upperBarMask.Value = this.maskLength;
                    this.lowerBarMask.Value = 0;
                }
            }
        }

        /// <summary>
        /// The marker position is the ratio times the total height minus 1, floored at 0. Positions
        /// up to lowerBarHeight-1 use the lower marker, and anything higher uses the upper marker
        /// with the lower height subtracted. For example, with a lower height of 80 and a total of
        /// 100, a ratio of 0.9 gives 89, which shows the upper marker with a bottom margin of 9.
        /// </summary>
        private void UpdatePeakHold()
        {
            //Update the position of peak hold symbol
            if (this.showPeakHold)
            {
                double peakHoldPosition =
                    MeterSlots.ImageScopeServerLayout.ExitPlugin(this.peakHoldDbLevel, MeterDisplayType.kFlatRMS) * this.totalBarHeight - 1;
                if (peakHoldPosition < 0)
                {
                    peakHoldPosition = 0;
                }

                if (peakHoldPosition <= this.lowerBarHeight - 1)
                {
                    //peak hold in lower bar
                    if (this.peakHoldMargin.Bottom != peakHoldPosition)
                    {
                        this.upperPeakHold.Opacity = 0;
                        this.lowerPeakHold.Opacity = 1;
                        this.peakHoldMargin.Bottom = peakHoldPosition;
                        this.lowerPeakHold.Margin = this.peakHoldMargin;
                    }
                }
                else
                {
                    //peak hold in upper bar
                    if (this.peakHoldMargin.Bottom != peakHoldPosition - this.lowerBarHeight)
                    {
                        this.upperPeakHold.Opacity = 1;
                        this.lowerPeakHold.Opacity = 0;
                        this.peakHoldMargin.Bottom = peakHoldPosition - this.lowerBarHeight;
                        this.upperPeakHold.Margin = this.peakHoldMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Each indicator and its frame are switched together, and only when the indicator's
        /// visibility differs from the flag. The public properties are written on every call.
        /// </summary>
        private void UpdateOverloadIndicators()
        {
            //Display the peak and over hold
            if (this.isOverload0dB)
            {
                if (this.overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    this.overload0dBIndicator.Visibility = Visibility.Visible;
                    this.overload0dBFrame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    this.overload0dBIndicator.Visibility = Visibility.Hidden;
                    this.overload0dBFrame.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload0dBProperty, this.isOverload0dB);
            if (this.isOverload6dB)
            {
                if (this.overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    this.overload6dBIndicator.Visibility = Visibility.Visible;
                    this.overload6dBFrame.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    this.overload6dBIndicator.Visibility = Visibility.Hidden;
                    this.overload6dBFrame.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload6dBProperty, this.isOverload6dB);
        }

        /// <summary>
        /// The level bar is updated first, and UpdatePeakHold reuses the total height that it
        /// scales by.
        /// </summary>
        private void UpdateDisplay()
        {
            this.UpdateLevelBar();
            this.UpdatePeakHold();
            this.UpdateOverloadIndicators();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A control that loads while hidden does not attach the handler here and relies on
            // OnVisibilityChanged to attach it later.
            if (this.IsVisible)
            {
                this.displayDbLevel = InitDisplayDbVal;
                this.peakHoldDbLevel = InitDisplayDbVal;
                this.UpdateDisplay();

                //RefreshTimer
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// On becoming visible, one tick runs at once so the bar catches up before the handler is
        /// attached. Hiding removes the handler, so a hidden bar stops updating.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
                }
            }
        }

        private int barIndex;

        /// <summary>
        /// Kept as fields, but read only inside UpdateLevelBar.
        /// </summary>
        private double levelRatio;

        private double levelPosition;

        /// <summary>
        /// Starts at 0, so the masks are first written once the rounded length becomes non-zero.
        /// </summary>
        private double maskLength;

        private bool isOverload0dB;
        private bool isOverload6dB;

        private static DispatcherTimer s_refreshTimer;


        private long lastTickTimestamp;
        /// <summary>
        /// Stopwatch time of the last tick at or above 6 dB, which the hold time is measured from.
        /// </summary>
        private long overload6dBTimestamp;
        private double totalBarHeight;
        private double lowerBarHeight;
        private double upperBarHeight;
        
        private double displayDbLevel = InitDisplayDbVal;
        /// <summary>
        /// Level in dB where the peak-hold marker is drawn, set on each tick.
        /// </summary>
        private double peakHoldDbLevel = InitDisplayDbVal;

        private bool showPeakHold = true;

        /// <summary>
        /// Left and right stay at 2, and only Bottom changes. The struct is copied into whichever
        /// marker's Margin is assigned.
        /// </summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);
    }
}
