/*
 * Drives a vertical signal level meter bar in WPF. A shared DispatcherTimer ticks every
 * MeterSettings.MeterUpdateMs, and each loaded, visible bar attaches its tick handler. On each
 * tick the bar reads the raw and peak values of every MeterEntry in its selected
 * SingleMeterBarInfo, converts them to dB and moves the displayed level toward the loudest entry
 * at a rate scaled by elapsed time. It also tracks 0 dB and held 6 dB overloads, then calls
 * UpdateDisplay, which sizes the masks, places the peak-hold marker and toggles the indicators.
 * BarNo picks the entry of SingleMeterBars, and OnRenderSizeChanged supplies the section heights.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;

namespace BrariTor
{
    internal partial class BitmapScopeEditorSerializer : UserControl
    {
        private const MeterDisplayType DisplayType = MeterDisplayType.Signal;
        /// <summary>
        /// Starting and floor level in dB. It is used for resets, for silent or invalid readings,
        /// and as the lower bound of each tick's maximum.
        /// </summary>
        private const double InitDisplayDbVal = -43d;

        /// <summary>
        /// Shared by every bar and created by the first constructor. It is never stopped, so each
        /// bar only adds or removes its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        private int barIndex;
        private double meterFill;
        private double fillHeight;
        private double maskHeight;
        private bool overload0dB;
        private bool overload6dB;
        /// <summary>
        /// Stopwatch ticks of the previous refresh. It starts at 0, so the first tick sees a huge
        /// elapsed time, and the clamp in the tick handler makes the level jump straight to its
        /// target.
        /// </summary>
        private long lastTickTimestamp;
        private long overload6dBTimestamp;
        private double totalHeight;
        private double lowerHeight;
        private double upperHeight;

        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Converts the scale's dB limits to linear amplitude with 10^(dB/20); for example, a
        /// minimum of -60 dB gives 0.001. Raw readings are clamped to this range before being
        /// converted back to dB.
        /// </summary>
        private readonly double minLinearValue = Math.Pow(10d, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxLinearValue = Math.Pow(10d, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));
        private double displayDbLevel = InitDisplayDbVal;
        private double peakDbLevel = InitDisplayDbVal;
        private bool showPeakHold = true;
        private Thickness peakHoldMargin = new Thickness(2d, 0d, 2d, 0d);

        public BitmapScopeEditorSerializer()
        {
            InitializeComponent();
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof(int), typeof(BitmapScopeEditorSerializer),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(BitmapScopeEditorSerializer),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register(
            "Overload0dB", typeof(bool), typeof(BitmapScopeEditorSerializer),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register(
            "Overload6dB", typeof(bool), typeof(BitmapScopeEditorSerializer),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(
            "PeakHoldVisibility", typeof(Visibility), typeof(BitmapScopeEditorSerializer),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Returns null when BarNo is -1 (its default) or past the end of the copied list, so the
        /// tick then reads no entries.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barIndex >= 0 && barIndex < meterBars.Count)
                {
                    return meterBars[barIndex];
                }
                return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BitmapScopeEditorSerializer bar = (BitmapScopeEditorSerializer)source;
            // Only records the index; visibility and level are re-evaluated only when
            // SingleMeterBars changes.
            bar.barIndex = bar.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BitmapScopeEditorSerializer bar = (BitmapScopeEditorSerializer)source;
            bar.meterBars.Clear();
            if (bar.SingleMeterBars == null)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }
            // Copies the bound list's items, so adding or removing items in the caller's list does
            // not affect this bar until the property is set again.
            bar.meterBars.AddRange(bar.SingleMeterBars.ToArray());
            if (bar.barIndex < 0 || bar.barIndex >= bar.meterBars.Count)
            {
                bar.Visibility = Visibility.Collapsed;
                return;
            }
            // A new bar layout clears any held 6 dB overload and restarts the level from the floor
            // before the first redraw.
            bar.overload6dBTimestamp = 0L;
            bar.overload6dB = false;
            bar.displayDbLevel = InitDisplayDbVal;
            bar.UpdateDisplay();
            bar.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public bool Overload0dB
        {
            // Read-only to callers; UpdateOverloadIndicators pushes its value through SetValue on
            // every display update.
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            BitmapScopeEditorSerializer bar = (BitmapScopeEditorSerializer)source;
            bar.showPeakHold = bar.PeakHoldVisibility == Visibility.Visible;
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public double DbLevel
        {
            get { return displayDbLevel; }
            set { displayDbLevel = value; }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The two section heights set the pixel scale used by UpdateLevel and UpdatePeakHold,
            // so they are re-read and the bar redrawn on each resize.
            lowerHeight = lowerSection.ActualHeight;
            upperHeight = upperSection.ActualHeight;
            totalHeight = lowerHeight + upperHeight;
            UpdateDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxDb = InitDisplayDbVal;
            double maxPeakDb = InitDisplayDbVal;

            // With no selected bar, or while hidden, no entries are read, so maxDb stays at the
            // floor and the level falls toward it.
            if (MeterInfo != null && IsVisible)
            {
                // The 0 dB flag is rebuilt from the entries on every tick, so it clears as soon as
                // no entry reports overload; the 6 dB flag below is held instead.
                overload0dB = false;
                foreach (MeterEntry entry in MeterInfo.MeterEntries)
                {
                    double[] values = MeterSlots.GetRawAndPeakMeterValue(entry);

                    double rawDb;
                    if (double.IsNaN(values[0]) || values[0] <= 0d)
                    {
                        rawDb = InitDisplayDbVal;
                    }
                    else
                    {
                        // For example, a raw value of 0.5 gives 20·log10(0.5) ≈ -6.02 dB. NaN or
                        // non-positive readings go to the floor because the logarithm has no value
                        // there.
                        rawDb = 20d * Math.Log10(RangeLimitHelper.RangeLimit<double>(values[0], minLinearValue, maxLinearValue));
                    }

                    double peakDb;
                    if (double.IsNaN(values[1]) || values[1] <= 0d)
                    {
                        peakDb = InitDisplayDbVal;
                    }
                    else
                    {
                        // Unlike the raw value, the peak value is not clamped to the scale range
                        // before conversion.
                        peakDb = 20d * Math.Log10(values[1]);
                    }

                    maxDb = Math.Max(maxDb, rawDb);
                    maxPeakDb = Math.Max(maxPeakDb, peakDb);
                    // Once one entry reports overload, the remaining entries are not asked.
                    if (!overload0dB)
                    {
                        overload0dB = MeterSlots.GetMeterOverload(entry);
                    }
                }
            }

            long now = Stopwatch.GetTimestamp();
            double elapsedSeconds = (double)(now - lastTickTimestamp) / Stopwatch.Frequency;
            lastTickTimestamp = now;

            // The delta from MeterTableScale is chosen by direction and multiplied by elapsed
            // seconds, then clamped so the level never passes maxDb. For example, display -20,
            // target -10, a rate of 100 and 0.05 s elapsed give 5, so the level becomes -15.
            bool rising = maxDb >= displayDbLevel;
            double delta = MeterTableScale.GetScaledDeltaDb(rising, displayDbLevel, DisplayType, null, null);
            delta *= elapsedSeconds;
            if (rising)
            {
                delta = Math.Min(delta, maxDb - displayDbLevel);
            }
            else
            {
                delta = Math.Max(delta, maxDb - displayDbLevel);
            }
            displayDbLevel += delta;
            // Keeps the peak marker from ever sitting below the displayed level.
            peakDbLevel = Math.Max(maxPeakDb, displayDbLevel);

            // Any reading at or above +6 dB sets the overload and restarts its hold time. The flag
            // clears only after the configured hold duration, in seconds, passes with no new
            // reading that high.
            if (maxDb >= 6d)
            {
                overload6dB = true;
                overload6dBTimestamp = now;
            }
            else if (overload6dB)
            {
                // A setting of exactly 61 is handled as an unlimited hold, using int.MaxValue
                // seconds as the limit.
                bool holdForever = Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d;
                if (now - overload6dBTimestamp > Stopwatch.Frequency * (holdForever ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration))
                {
                    overload6dB = false;
                }
            }

            UpdateDisplay();
        }

        private void UpdateLevel()
        {
            meterFill = MeterTableScale.GetMeterFill(displayDbLevel, DisplayType);
            // Caps the fill at one pixel below the full height, so some mask always remains, and
            // floors it at zero. Before the first resize all heights are zero, so the fill ends up
            // at 0.
            fillHeight = meterFill * totalHeight;
            if (fillHeight > totalHeight - 1d)
            {
                fillHeight = totalHeight - 1d;
            }
            if (fillHeight < 0d)
            {
                fillHeight = 0d;
            }

            // The mask covers the unfilled part from the top and is applied only when its rounded
            // height changes. It fills the upper section first and spills into the lower one: with
            // a total of 200, an upper height of 50 and a fill of 0.3, fillHeight is 60 and the
            // mask 140, so upperMask gets 50 and lowerMask gets 90.
            double newMaskHeight = Math.Ceiling(totalHeight - fillHeight);
            if (newMaskHeight != maskHeight)
            {
                maskHeight = newMaskHeight;
                if (maskHeight > upperHeight)
                {
                    upperMask.Value = upperHeight;
                    lowerMask.Value = maskHeight - upperHeight;
                    return;
                }
                upperMask.Value = maskHeight;
                lowerMask.Value = 0d;
            }
        }

        private void UpdatePeakHold()
        {
            if (showPeakHold)
            {
                // Position is in pixels from the bottom, one pixel below the peak's fill line.
                double peakPosition = MeterTableScale.GetMeterFill(peakDbLevel, DisplayType) * totalHeight - 1d;
                if (peakPosition < 0d)
                {
                    peakPosition = 0d;
                }

                // The marker is shown in whichever section holds it, and the other is hidden by
                // opacity. In the upper section the bottom margin is offset by lowerHeight: a
                // lowerHeight of 150 and a position of 170 give a margin of 20. Margins are
                // assigned only when the stored bottom value differs.
                if (peakPosition <= lowerHeight - 1d)
                {
                    if (peakHoldMargin.Bottom != peakPosition)
                    {
                        upperPeakHold.Opacity = 0d;
                        lowerPeakHold.Opacity = 1d;
                        peakHoldMargin.Bottom = peakPosition;
                        lowerPeakHold.Margin = peakHoldMargin;
                    }
                }
                else if (peakHoldMargin.Bottom != peakPosition - lowerHeight)
                {
                    upperPeakHold.Opacity = 1d;
                    lowerPeakHold.Opacity = 0d;
                    peakHoldMargin.Bottom = peakPosition - lowerHeight;
                    upperPeakHold.Margin = peakHoldMargin;
                }
            }
        }

        private void UpdateOverloadIndicators()
        {
            // Visibilities are written only when they differ from the wanted state; Hidden, unlike
            // Collapsed, keeps the indicators' layout space.
            if (overload0dB)
            {
                if (overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    overload0dBIndicator.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overload0dBIndicator.Visibility != Visibility.Hidden)
            {
                overload0dBIndicator.Visibility = Visibility.Hidden;
                overload0dBBorder.Visibility = Visibility.Hidden;
            }
            SetValue(Overload0dBProperty, overload0dB);

            if (overload6dB)
            {
                if (overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    overload6dBIndicator.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overload6dBIndicator.Visibility != Visibility.Hidden)
            {
                overload6dBIndicator.Visibility = Visibility.Hidden;
                overload6dBBorder.Visibility = Visibility.Hidden;
            }
            SetValue(Overload6dBProperty, overload6dB);
        }

        private void UpdateDisplay()
        {
            UpdateLevel();
            UpdatePeakHold();
            UpdateOverloadIndicators();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Only a visible bar resets and attaches to the timer; a bar loaded while hidden
            // attaches later through OnVisibilityChanged.
            if (IsVisible)
            {
                displayDbLevel = InitDisplayDbVal;
                peakDbLevel = InitDisplayDbVal;
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Detaching stops the shared timer from calling into a bar that has left the
                // visual tree.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // An immediate tick refreshes the bar as soon as it becomes visible rather than at
                // the next interval; once hidden, it stops receiving ticks.
                s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
            else if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
