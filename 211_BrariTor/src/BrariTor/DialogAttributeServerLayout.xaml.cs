/*
 * A level meter bar control that picks one SingleMeterBarInfo out of SingleMeterBars by BarNo and,
 * on each tick of a timer shared by all instances of the class, converts that entry's meter values
 * to dB. It then takes the loudest value and eases the displayed level toward it at a rate from
 * CloseFunction scaled by the elapsed time. The smoothed level is mapped by ExitPlugin to a
 * fraction of the bar height and drawn by setting barMask to the unlit length. Overload is raised
 * only when ShowOverload is set and an entry reports overload through DisconnectAspect. OnLoad
 * attaches the tick handler and OnUnload removes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for DialogAttributeServerLayout.xaml
    /// </summary>
    internal partial class DialogAttributeServerLayout
    {
        public DialogAttributeServerLayout()
        {
            // This sets displayType and the linear minLevel and maxLevel before the markup loads,
            // so they are ready before any property callback redraws.
            this.SetDisplayType(MeterDisplayType.kFlatPeak);

            this.InitializeComponent();
            //apply aliased render, save off screen rendering memory
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            // The first instance creates the timer and later instances reuse it. IsEnabled starts
            // it at once, so it keeps ticking whether or not any handler is attached.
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
        /// The default of -1 selects no bar, so MeterInfo returns null until a valid index is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),

            typeof(DialogAttributeServerLayout),
            new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        /// <summary>
        /// The change callback copies the list into meterBars and decides whether the control is
        /// shown.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<SingleMeterBarInfo>),

            typeof(DialogAttributeServerLayout),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>
        /// Changing LargeScale re-applies kFlatPeak, the same type the constructor sets, and
        /// redraws.
        /// </summary>
        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register(
                "LargeScale",
                typeof(bool),

                typeof(DialogAttributeServerLayout),
                new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// The public wrapper has only a getter, and UpdateOverload is the only writer.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register(
            "Overload",
            typeof(bool),

            typeof(DialogAttributeServerLayout),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register(
                "ShowOverload",
                typeof(bool),

                typeof(DialogAttributeServerLayout),
                new UIPropertyMetadata(false));

        /// <summary>
        /// This is a snapshot taken when SingleMeterBars is assigned, so items added to or removed
        /// from the bound list later are not seen until the property is set again.
        /// </summary>
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        /// <summary>
        /// Returns null when barIndex is outside the snapshot. For example, the default -1, or
        /// BarNo 3 with three entries, both give null.
        /// </summary>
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
        /// When a list already exists, the list callback runs again so that visibility and the
        /// level reset follow the new index. Otherwise a later list assignment picks up the stored
        /// index.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DialogAttributeServerLayout meterBar = (DialogAttributeServerLayout)source;
            meterBar.barIndex = meterBar.BarNo;
            if (meterBar.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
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
        /// The control is hidden if the list is null or barIndex does not fall inside it. Otherwise
        /// the mask refresh and the level are reset, the bar is redrawn and then shown.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            DialogAttributeServerLayout brariTorScreensSignalMeterBar =
                (DialogAttributeServerLayout)source;
            brariTorScreensSignalMeterBar.meterBars.Clear();
            if (brariTorScreensSignalMeterBar.SingleMeterBars == null)
            {
                brariTorScreensSignalMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            brariTorScreensSignalMeterBar.meterBars.AddRange(
                brariTorScreensSignalMeterBar.SingleMeterBars.ToArray());
            if (brariTorScreensSignalMeterBar.barIndex < 0

                || brariTorScreensSignalMeterBar.barIndex
                >= brariTorScreensSignalMeterBar.meterBars.Count)
            {
                brariTorScreensSignalMeterBar.Visibility = Visibility.Hidden;
                return;
            }

            // Zeroing the timestamp makes the 0.2 s refresh condition in UpdateLevelBar true, so
            // the mask is written on this redraw even if its length is unchanged.
            brariTorScreensSignalMeterBar.lastMaskUpdateTimestamp = 0;
            brariTorScreensSignalMeterBar.displayDbLevel = InitDisplayDbVal;
            brariTorScreensSignalMeterBar.UpdateDisplay();
            brariTorScreensSignalMeterBar.Visibility = Visibility.Visible;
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
        /// <summary>
        /// Also runs UpdateDisplay, so the bar is redrawn with the current level.
        /// </summary>
        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DialogAttributeServerLayout brariTorScreensSignalMeterBar =
                (DialogAttributeServerLayout)source;
            brariTorScreensSignalMeterBar.SetDisplayType(MeterDisplayType.kFlatPeak);
            brariTorScreensSignalMeterBar.UpdateDisplay();
        }

        public bool LargeScale
        {
            get
            {
                return (bool)this.GetValue(LargeScaleProperty);
            }
            set
            {
                this.SetValue(LargeScaleProperty, value);
            }
        }

        public bool Overload
        {
            get
            {
                return (bool)this.GetValue(OverloadProperty);
            }
        }

        public bool ShowOverload
        {
            get
            {
                return (bool)this.GetValue(ShowOverloadProperty);
            }
            set
            {
                this.SetValue(ShowOverloadProperty, value);
            }
        }

        //variables for RMS or Peak level
        private MeterDisplayType displayType;

        /// <summary>
        /// These are linear amplitude bounds, 10^(0.05·dB), worked out from the display type's dB
        /// limits. For example, -20 dB gives 0.1. They are passed to EnablePane together with each
        /// calibrated value.
        /// </summary>
        private double minLevel;
        private double maxLevel;

        /// <summary>
        /// This is the smoothed level in dB that the bar actually shows. Each tick moves it toward
        /// the target, and the list callback and OnLoad reset it.
        /// </summary>
        private double displayDbLevel = InitDisplayDbVal;

        private void SetDisplayType(MeterDisplayType meterDisplayType)
        {
            this.displayType = meterDisplayType;
            this.minLevel =
                Math.Pow(10, 0.05 * MeterSlots.ImageScopeServerLayout.QuoteAddin(this.displayType));
            this.maxLevel = Math.Pow(10, 0.05 * MeterSlots.ImageScopeServerLayout.ProcessTextFile(this.displayType));
        }

        /// <summary>
        /// The bar height is cached here because UpdateLevelBar scales the level fraction by it,
        /// and 0 before the first layout keeps the mask at 0.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.barHeight = this.barFrame.ActualHeight;
            this.UpdateDisplay();
        }
        /// <summary>
        /// This floor is used as the level for NaN or non-positive readings and as the reset value.
        /// </summary>
        private const double InitDisplayDbVal = -43.0;

        /// <summary>
        /// The target is the highest dB across all entries of the selected bar. With no bar
        /// selected, or while the control is hidden, the target stays at the floor, so the display
        /// falls toward it.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDbLevel = InitDisplayDbVal;
            this.isOverload = false;

            if (this.MeterInfo != null && this.IsVisible)
            {
                foreach (MeterEntry meterEntry in this.MeterInfo.MeterEntries)
                {
                    double calibratedValue = MeterSlots.AspectLayoutServerLayout.DeployIcon(meterEntry);

                    double dbLevel;
                    // Log10 of zero or a negative number is not finite, so these readings are
                    // mapped to the floor.
                    if (double.IsNaN(calibratedValue) || calibratedValue <= 0)
                    {
                        dbLevel = InitDisplayDbVal;
                    }
                    else
                    {
                        // 20·log10 turns an amplitude into dB, so 0.1 becomes -20 and 1 becomes 0.
                        dbLevel =
                            20
                            * Math.Log10(
                                Utils.AspectStreamServerLayout.EnablePane<double>(calibratedValue, this.minLevel,
                                    this.maxLevel));
                    }

                    maxDbLevel = Math.Max(maxDbLevel, dbLevel);

                    // Once one entry has reported overload, DisconnectAspect is not called for the
                    // remaining entries in this tick.
                    if (!this.isOverload)
                    {
                        this.isOverload =
                            MeterSlots.AspectLayoutServerLayout.DisconnectAspect(meterEntry);
                    }
                }
            }

            //Smooth the motion
            long timestamp = Stopwatch.GetTimestamp();
            // On the first tick, lastTickTimestamp is still 0, so the elapsed time is large and
            // the clamp below can move the display straight to the target.
            double elapsedTimeInSecond = (timestamp - this.lastTickTimestamp) / (double)Stopwatch.Frequency;
            this.lastTickTimestamp = timestamp;

            // Equal levels count as rising, so the Min branch clamps the step to zero.
            bool isRising = maxDbLevel >= this.displayDbLevel;
            double changingRate = MeterSlots.ImageScopeServerLayout.CloseFunction(isRising, this.displayDbLevel, this.displayType);

            // Min when rising and Max when falling stop the step from passing the target. For
            // example, with the display at -30, the target at -10 and a rate of 40 dB/s over 0.05
            // s, the step is 2 dB and the display becomes -28. A 25 dB step would be cut to 20.
            changingRate *= elapsedTimeInSecond;
            if (isRising)
            {
                changingRate = Math.Min(changingRate, maxDbLevel - this.displayDbLevel);
            }
            else
            {
                changingRate = Math.Max(changingRate, maxDbLevel - this.displayDbLevel);
            }

            this.displayDbLevel += changingRate;
            this.UpdateDisplay();
        }

        /// <summary>
        /// ExitPlugin's result times barHeight gives the lit length, which is clamped to [0,
        /// barHeight-1]. The mask is the rounded-up remainder. For example, with a height of 100, a
        /// fraction of 0.374 gives 37.4 and a mask of 63, and a fraction of 1.2 is clamped to 99
        /// and gives a mask of 1.
        /// </summary>
        private void UpdateLevelBar()
        {
            double dbLevel = MeterSlots.ImageScopeServerLayout.ExitPlugin(this.displayDbLevel, this.displayType);
            double levelPosition = dbLevel * this.barHeight;
            levelPosition = Math.Min(levelPosition, this.barHeight - 1);
            levelPosition = Math.Max(levelPosition, 0);

            double newMaskLength = Math.Ceiling(this.barHeight - levelPosition);
            bool bNeedUpdate = false;
            if (newMaskLength != this.maskLength)
            {
                this.maskLength = newMaskLength;
                bNeedUpdate = true;
            }

            // The mask is written when its length changes, and the current value is written again
            // at least every 0.2 s.
            if (bNeedUpdate
                || Stopwatch.GetTimestamp() - this.lastMaskUpdateTimestamp
                > Stopwatch.Frequency * 0.2)
            {
                this.lastMaskUpdateTimestamp = Stopwatch.GetTimestamp();
                this.barMask.Value = this.maskLength;
            }
        }

        /// <summary>
        /// The property is written only when the combined flag changes, which avoids repeated
        /// change notifications on every tick.
        /// </summary>
        private void UpdateOverload()
        {
            bool overload = this.ShowOverload && this.isOverload;
            if (this.Overload != overload)
            {
                this.SetValue(OverloadProperty, overload);
            }
        }

        private void UpdateDisplay()
        {
            this.UpdateLevelBar();
            this.UpdateOverload();
        }

        /// <summary>
        /// Resetting the level here makes a newly loaded bar start from the floor instead of from a
        /// stale value.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            //RefreshTimer
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }

            this.displayDbLevel = InitDisplayDbVal;
            this.UpdateDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Mirrors BarNo and is the index that MeterInfo and the list callback check.
        /// </summary>
        private int barIndex;
        /// <summary>
        /// Static, so one timer drives every instance of this class.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;


        /// <summary>
        /// Stays 0 until the first tick, which makes the first elapsed interval long.
        /// </summary>
        private long lastTickTimestamp;
        private double barHeight;
        private double maskLength;

        //Support over hold
        private bool isOverload;
        /// <summary>
        /// Time of the last barMask write, in Stopwatch ticks, which UpdateLevelBar uses for its
        /// 0.2 s refresh.
        /// </summary>
        private long lastMaskUpdateTimestamp;
    }
}
