/*
 * A WPF meter bar that shows, as a fill height, the highest level among the meters in one entry of
 * a configuration list, and sets an Overload flag when ShowOverload is on and any of those meters
 * reports overload. BarNo picks the entry and SingleMeterBars supplies the list; each list change
 * copies it, resets the pointer and redraws. One dispatcher timer is shared by every instance, and
 * each instance subscribes its tick handler on Loaded and unsubscribes on Unloaded. Each tick
 * reads the meters, converts them to dB, moves the displayed value toward the peak at a rate
 * scaled by elapsed time, then redraws the bar and the overload flag.
 */
namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.WpfCustomControls;
    using Utils;
    using Timer = System.Windows.Threading.DispatcherTimer;

    internal partial class OverviewSignalMeterBar
    {
        #region Data
        /// <summary>
        /// The default of -1 selects no entry, so the bar stays collapsed until a valid index and a
        /// list are both set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int), typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(OverviewSignalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register("LargeScale", typeof(bool), typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// Written only by UpdateOverload through SetValue; the public property has just a getter.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register("Overload", typeof(bool), typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty = DependencyProperty.Register("ShowOverload", typeof(bool), typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Floor of the display in dB: used when a reading is missing or not positive, and as the
        /// reset value for the pointer.
        /// </summary>
        private const double InitDisplayDbVal = -43;
        /// <summary>
        /// Refilled with the selected entry's meter numbers each time SingleMeterBars changes.
        /// </summary>
        private readonly List<int> meterNumbers; 
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();      // 存储表盘配置信息
        private int barIndex;      // 缓存的 BarNo 属性值(用作索引)
        private MeterDisplayType displayType;   // 表盘类型
        private double minDisplayValue;  // 表盘显示下限值
        private double maxDisplayValue; // 表盘显示上限值
        private double displayDbVal = InitDisplayDbVal;       // 表盘当前显示值（与实际测量值相比有延时，当 LargeScale=true 时必定有，反之不一定）
        /// <summary>
        /// Last pixel value sent to barRectangle, compared against each new value to detect a
        /// change.
        /// </summary>
        private double lastBarValue;
        private bool moduleOverload;
        /// <summary>
        /// Static, so one timer is shared by all instances; the first constructor creates it.
        /// </summary>
        private static Timer s_refreshTimer;
        /// <summary>
        /// Stopwatch timestamp of the last write to barRectangle; zero forces the next UpdateBar to
        /// write, since more than 0.2 s has then passed.
        /// </summary>
        private long lastBarUpdateTicks;
        /// <summary>
        /// Timestamp of the previous tick, used to scale the pointer step by real elapsed time.
        /// </summary>
        private long lastTickTicks;
        /// <summary>
        /// Cached from barBorder on each render size change; it is zero until the first layout,
        /// which keeps the bar at 0.
        /// </summary>
        private double barHeight;
        #endregion

        public OverviewSignalMeterBar()
        {
            meterNumbers = new List<int>();
            // Runs before InitializeComponent so displayType and the limits are set before any
            // XAML-assigned property can reach RefreshDisplay.
            this.SetDisplayType(MeterDisplayType.Subrack_DBMmeter);
            InitializeComponent();
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Only the first instance creates the timer; at Send priority it ticks on the UI
            // thread and is enabled at once.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new Timer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(RegistryConverter.versionCount),
                    IsEnabled = true
                };
            }
        }

        /// <summary>
        /// Null when barIndex is outside the list, so every caller checks for null first.
        /// </summary>
        private SingleMeterBarInfo MeterInfo => (this.barIndex >= 0 && this.barIndex < this.meterBars.Count) ? this.meterBars[this.barIndex] : null;

        /// <summary>
        /// Gets or sets 获取或设置 表盘索引
        /// </summary>
        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var self = (OverviewSignalMeterBar)source;
            // Only caches the index; visibility and meterNumbers are recomputed only when
            // SingleMeterBars changes, so BarNo should be set before the list or the list
            // reassigned.
            self.barIndex = self.BarNo;
        }

        /// <summary>
        /// Gets or sets 获取和设置配置列表
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var self = (OverviewSignalMeterBar)source;
            self.meterBars.Clear();
            if (self.SingleMeterBars == null)
            {
                self.Visibility = Visibility.Collapsed;
                return;
            }

            // ToArray copies the elements, so later adds or removes on the bound list do not
            // change meterBars.
            self.meterBars.AddRange(self.SingleMeterBars.ToArray());

            // For example BarNo -1, or BarNo 3 with three entries, collapses the bar.
            if (self.barIndex < 0 || self.barIndex >= self.meterBars.Count)
            {
                self.Visibility = Visibility.Collapsed;
                return;
            }

            self.lastBarUpdateTicks = 0;
            if (self.MeterInfo != null)
            {
                self.meterNumbers.Clear();

                foreach (var meterTmp in self.MeterInfo.MeterEntries)
                {
                    self.meterNumbers.Add(meterTmp.MeterNum);
                }
            }

            // 重置表盘指针
            self.displayDbVal = InitDisplayDbVal; 
            // Redraws with the reset pointer before the bar becomes visible.
            self.RefreshDisplay();
            self.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets 获取或设置 表盘的大小
        /// </summary>
        public bool LargeScale
        {
            get
            {
                return (bool)GetValue(LargeScaleProperty);
            }

            set
            {
                this.SetValue(LargeScaleProperty, value);
            }
        }

        /// <summary>
        /// 获取 是否有模块过载
        /// </summary>
        public bool Overload => (bool)GetValue(OverloadProperty);

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var self = (OverviewSignalMeterBar)source;
            // The type is the same whichever value LargeScale takes; the call recomputes the
            // limits and redraws.
            self.SetDisplayType(MeterDisplayType.Subrack_DBMmeter);
            self.RefreshDisplay();
        }

        /// <summary>
        /// 获取或设置 是否显示模块过载告警
        /// </summary>
        public bool ShowOverload
        {
            get { return (bool)GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }

        private void SetDisplayType(MeterDisplayType type)
        {
            this.displayType = type;
            // Treats the returned limits as dB and turns them into linear amplitude as 10^(dB/20);
            // for example -40 dB gives 0.01.
            this.minDisplayValue = Math.Pow(10, 0.05 * MenuConverter.SaveDialog(this.displayType));
            this.maxDisplayValue = Math.Pow(10, 0.05 * MenuConverter.GenerateSelection(this.displayType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.barHeight = this.barBorder.ActualHeight;
            this.RefreshDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with the call in the finally block, so the closing call runs even if the
                // tick throws.
                CommandTableAspectToken.UncheckRegistry("OverviewSignalMeterBar.TimerTick");
                // Starting from the floor means that with no entry or a hidden bar the target is
                // the floor and the pointer falls.
                double maxDbVal = InitDisplayDbVal;
                this.moduleOverload = false;
                if (this.MeterInfo != null && this.IsVisible)
                {
                    foreach (var meterTmp in this.MeterInfo.MeterEntries)
                    {
                        double actualVal = MenuTable.UncheckAction(meterTmp.MeterNum, meterTmp.MeterType);
                        double dbVal;
                        // The logarithm is undefined for NaN, zero or negative values, so those
                        // read as the floor.
                        if (double.IsNaN(actualVal) || actualVal <= 0)
                        {
                            dbVal = InitDisplayDbVal;
                        }
                        else
                        {
                            // The reading and the linear limits go through DeployCommand and the
                            // result is turned back into dB; for example 0.1 gives -20 dB.
                            dbVal = 20 * Math.Log10(NodeCollectionAspectToken.DeployCommand<double>(actualVal, this.minDisplayValue, this.maxDisplayValue));
                        }

                        maxDbVal = Math.Max(maxDbVal, dbVal);
                        // Once one meter reports overload, SearchComponent is not called for the
                        // rest.
                        if (!this.moduleOverload)
                        {
                            this.moduleOverload = MenuTable.SearchComponent(meterTmp.MeterNum, meterTmp.MeterType);
                        }
                    }
                }

                // maxDbVal 当前真实表盘指针(显示值无法超过此值)
                // displayDbVal 表盘当前显示的指针位置，与真实值相比可能有延时
                long now = Stopwatch.GetTimestamp();
                // Scaling by elapsed seconds makes the rate per second independent of the timer
                // interval; at 20 dB/s and 0.05 s the step is 1 dB.
                double elapsedSeconds = (double)(now - this.lastTickTicks) / Stopwatch.Frequency;
                this.lastTickTicks = now;
                // Equality counts as rising, and the step is then clamped to zero.
                bool dBm_increase = maxDbVal >= this.displayDbVal;
                double step = MenuConverter.ShowDatabase(dBm_increase, this.displayDbVal, this.displayType, null, null);
                step *= elapsedSeconds;
                if (dBm_increase)
                {
                    // Prevents overshoot: at display -30, peak -29.5 and step 1, the step becomes
                    // 0.5.
                    step = Math.Min(step, maxDbVal - this.displayDbVal);
                }
                else
                {
                    // In the falling case a negative step is limited so the pointer stops at the
                    // peak instead of passing below it.
                    step = Math.Max(step, maxDbVal - this.displayDbVal);
                }

                this.displayDbVal += step;

                // 根据表盘当前指针显示bar
                this.RefreshDisplay();
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        private void UpdateBar()
        {
            // ToggleDevice gives the fill fraction; target is clamped to 0 through barHeight-1 so
            // the bar never reaches the very top, and barValue is the distance from the top; with
            // height 100 and fraction 0.3 it is 70.
            double per = MenuConverter.ToggleDevice(this.displayDbVal, this.displayType);
            double target = per * this.barHeight;
            target = Math.Min(target, this.barHeight - 1);    // 指针最高到顶
            target = Math.Max(target, 0);  // 指针可以到底
            double barValue = Math.Ceiling(this.barHeight - target);

            // 三种情况：值未变化（不触发）；自上次有效变化已超时（触发）；值发生变化（触发）
            bool changed = false;
            if (barValue != this.lastBarValue)
            {
                this.lastBarValue = barValue;
                changed = true;
            }

            // Writes on a change, and otherwise at least once every 0.2 s of Stopwatch ticks even
            // when unchanged.
            if (changed || (Stopwatch.GetTimestamp() - this.lastBarUpdateTicks) > (Stopwatch.Frequency * 0.2))
            {
                this.lastBarUpdateTicks = Stopwatch.GetTimestamp();
                this.barRectangle.Value = this.lastBarValue;
            }
        }

        private void UpdateOverload()
        {
            // With ShowOverload off the flag stays false whatever the meters report.
            bool overload = this.ShowOverload && this.moduleOverload;  // 有模块过载
            // Sets the property only on a change, so bindings are notified only when the state
            // flips.
            if (this.Overload != overload)
            {
                this.SetValue(OverloadProperty, overload);
            }
        }

        private void RefreshDisplay()
        {
            this.UpdateBar();
            this.UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Subscribes on load, so only loaded bars are driven by the shared timer.
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }
            this.displayDbVal = InitDisplayDbVal;
            // Sets the first elapsed-time reference, so the first tick measures from load instead
            // of from zero.
            this.lastTickTicks = Stopwatch.GetTimestamp();
            this.RefreshDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Unsubscribing stops updates for this bar while the shared timer keeps running
                // for the others.
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }
    }
}
