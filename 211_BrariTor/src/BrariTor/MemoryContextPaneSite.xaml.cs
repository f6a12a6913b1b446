/*
 * Drives one vertical level-meter bar. A shared UI-thread timer polls the amplitudes of the
 * selected bar's meter entries and converts the loudest to dB. The displayed value then eases
 * toward that peak at a rate supplied per meter type, and the result is mapped to a bar height.
 * The bound SingleMeterBars list and BarNo choose which entries are read, and assigning the list
 * resets state and decides visibility. Loading subscribes the instance to the static timer and
 * unloading unsubscribes it, and an overload flag gathered each tick is shown only when
 * ShowOverload is also true.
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
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    internal partial class MemoryContextPaneSite
    {
        /// <summary>
        /// Floor of the display in dB; it is the starting value, the value taken for silent or
        /// invalid readings, and the lowest peak a tick can report.
        /// </summary>
        private const double InitDisplayDbVal = -43; // dB

        /// <summary>
        /// Private snapshot of the bound SingleMeterBars list, refilled on every change of that
        /// property; MeterInfo indexes into it with _barNo.
        /// </summary>
        private readonly List<SingleMeterBarInfo> _meterInfos = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Meter numbers of the selected bar's entries, rebuilt whenever a list with a valid index
        /// is assigned.
        /// </summary>
        private readonly List<int> _additionalInfos;

        /// <summary>
        /// Pixel height of BarMid, refreshed on each render-size change; bar positions are computed
        /// as fractions of it.
        /// </summary>
        private double _average;
        private int _barNo;
        private double _barHeight;

        private MeterDisplayType _meterType;

        // Indicate over-range of meters
        private bool _overload;
        /// <summary>
        /// Stopwatch tick count of the last write to BarMark; zero forces the next UpdateBar to
        /// write.
        /// </summary>
        private long _refreshTimestamp;
        /// <summary>
        /// One timer shared by every instance; the first constructor creates and starts it, and
        /// each instance attaches its own Tick handler on load.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Stopwatch tick count of the previous tick, used to scale the per-second rate by the real
        /// elapsed time.
        /// </summary>
        private long _timestampB;
        /// <summary>
        /// Linear equivalents of two dB values the provider returns for the current meter type,
        /// passed with each amplitude into the conversion in the tick.
        /// </summary>
        private double _valA;
        private double _valB;
        /// <summary>
        /// Displayed level in dB that eases toward each tick's peak.
        /// </summary>
        private double _valueA = InitDisplayDbVal;

        public MemoryContextPaneSite()
        {
            _additionalInfos = new List<int>();

            // Sets _meterType and precomputes _valA and _valB before any tick can read them.
            SetMeterType(MeterDisplayType.OverviewOutput);

            InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                                     {
                                         Interval = TimeSpan.FromMilliseconds(MeterSlots.TeltanexContext.firstTimer),
                                         IsEnabled = true
                                     };
            }
        }

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof (int), typeof (MemoryContextPaneSite),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars", typeof (List<SingleMeterBarInfo>), typeof (MemoryContextPaneSite),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(
            "LargeScale", typeof (bool), typeof (MemoryContextPaneSite),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register(
            "Overload", typeof (bool), typeof (MemoryContextPaneSite),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty = DependencyProperty.Register(
            "ShowOverload", typeof (bool), typeof (MemoryContextPaneSite),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Entry selected by _barNo, or null when the index is out of range, including the default
        /// BarNo of -1.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (_barNo >= 0 && _barNo < _meterInfos.Count)
                {
                    return _meterInfos[_barNo];
                }

                return null;
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (MemoryContextPaneSite) source;
            // Only caches the index; visibility and the display reset happen when SingleMeterBars
            // is assigned, so a BarNo set afterwards changes which entry is polled but not the
            // visibility.
            control._barNo = control.BarNo;
        }

        public int BarNo
        {
            get { return (int) GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (MemoryContextPaneSite) source;
            // Cleared first so a null list or an invalid index leaves no stale entries for the
            // timer to poll.
            control._meterInfos.Clear();
            if (control.SingleMeterBars == null)
            {
                control.Visibility = Visibility.Hidden;
                return;
            }

            // ToArray copies the references, so later edits to the bound list are not seen until
            // the property is assigned again.
            control._meterInfos.AddRange(control.SingleMeterBars.ToArray());

            if (control._barNo < 0 || control._barNo >= control._meterInfos.Count)
            {
                control.Visibility = Visibility.Hidden;
                return;
            }

            // Zero makes the next UpdateBar write BarMark even if the height did not change.
            control._refreshTimestamp = 0;
            if (control.MeterInfo != null)
            {
                control._additionalInfos.Clear();
                foreach (
                    var entry in control.MeterInfo.MeterEntries)
                {
                    control._additionalInfos.Add(entry.MeterNum);
                }
            }

            // Restarts the eased level at the floor so the new bar rises from the bottom instead
            // of carrying the previous level.
            control._valueA = InitDisplayDbVal;

            control.UpdateDisplay();

            control.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>) GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (MemoryContextPaneSite) source;
            control.SetMeterType(MeterDisplayType.OverviewOutput);
            control.UpdateDisplay();
        }


        public bool LargeScale
        {
            get
            {
                return (bool) GetValue(LargeScaleProperty);
            }

            set
            {
                SetValue(LargeScaleProperty, value);
            }
        }

        // Indicate over-range of meters
        public bool Overload
        {
            get { return (bool) GetValue(OverloadProperty); }
        }

        public bool ShowOverload
        {
            get { return (bool) GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }

        private void SetMeterType(MeterDisplayType meterType)
        {
            _meterType = meterType;
            // 10^(0.05*x) converts dB to linear amplitude; e.g. -20 dB gives 0.1 and 0 dB gives 1.
            _valA = Math.Pow(10, 0.05*MeterSlots.ComponentProvider.OrderTreeNode(_meterType));
            _valB = Math.Pow(10, 0.05*MeterSlots.ComponentProvider.DisableBookmark(_meterType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _average = BarMid.ActualHeight;
            UpdateDisplay();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with DisableNode in the finally block, so that call runs even when
                // polling throws.
                ControlProviderPaneSite.CloseConfig("OverviewSignalMeterBar.TimerTick");

                // The peak starts at the floor, so when nothing is selected or visible the level
                // eases back down to -43 dB.
                double maxing = InitDisplayDbVal;
                _overload = false;
                if (MeterInfo != null && IsVisible)
                {
                    foreach (var entry in MeterInfo.MeterEntries)
                    {
                        var amplitude = MeterSlots.AddinLayout.AttachAssistant(entry.MeterNum, entry.MeterType);
                        double db;

                        // Log10 of zero is negative infinity and of a negative or NaN value is
                        // NaN, so such readings are taken as the floor.
                        if (double.IsNaN(amplitude) || amplitude <= 0)
                        {
                            db = InitDisplayDbVal;
                        }
                        else
                        {
                            // 20*log10 turns the converted amplitude into dB; e.g. a value of 0.1
                            // yields -20 dB.
                            db = 20 * Math.Log10(Utils.DockingPaneConverterPaneSite.LoadMenuItem<double>(amplitude, _valA, _valB));
                        }
                        maxing = Math.Max(maxing, db);
                        // Once any entry reports overload, the remaining entries are not asked.
                        if (!_overload)
                        {
                            _overload = MeterSlots.AddinLayout.AttachContext(entry.MeterNum, entry.MeterType);
                        }
                    }
                }

                var now = Stopwatch.GetTimestamp();
                // On the first tick _timestampB is 0, so secs spans the whole Stopwatch count; the
                // caps below still limit the step to the gap.
                var secs = (double) (now - _timestampB)/Stopwatch.Frequency;
                _timestampB = now;

                // True when the peak is at or above the displayed level, so the level has to move
                // up.
                var isDecay = (maxing >= _valueA);
                var rate = MeterSlots.ComponentProvider.UncheckAddin(isDecay, _valueA, _meterType);
                rate = rate*secs;
                if (isDecay)
                {
                    // Caps an upward step at the gap so the level never passes the peak; e.g. a 5
                    // dB step from -43 toward -10 lands at -38, while from -12 it is cut to 2 and
                    // lands at -10.
                    rate = Math.Min(rate, maxing - _valueA);
                }
                else
                {
                    // Mirrors the cap for a downward step: Math.Max keeps a negative step from
                    // taking the level below the peak.
                    rate = Math.Max(rate, maxing - _valueA);
                }
                _valueA = (_valueA + rate);
                UpdateDisplay();
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        private void UpdateBar()
        {
            double clamped = MeterSlots.ComponentProvider.IncreasePane(_valueA, _meterType);
            // e.g. with _average 200 and a fraction of 0.25, height is 50 and the bar value is
            // ceil(200 - 50) = 150; a fraction of 1.2 is capped at 199, giving 1.
            double height = clamped*_average;
            height = Math.Min(height, _average - 1.0);
            height = Math.Max(height, 0.0);
            var newBarHeight = Math.Ceiling(_average - height);

            var barChanged = false;
            if (newBarHeight != _barHeight)
            {
                _barHeight = newBarHeight;
                barChanged = true;
            }

            // Stopwatch.Frequency*0.2 is the tick count of 200 ms, so an unchanged height is still
            // rewritten at most about five times a second.
            if (barChanged || (Stopwatch.GetTimestamp() - _refreshTimestamp) > Stopwatch.Frequency*0.2)
            {
                _refreshTimestamp = Stopwatch.GetTimestamp();
                BarMark.Value = _barHeight;
            }
        }

        private void UpdateOverload()
        {
            // The read-only Overload property is written only here, combining the tick's flag with
            // ShowOverload, and only when the result differs.
            var overload = ShowOverload && _overload;
            if (Overload != overload)
            {
                SetValue(OverloadProperty, overload);
            }
        }

        private void UpdateDisplay()
        {
            UpdateBar();
            UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Each loaded instance adds its handler to the single shared timer; OnUnload removes
            // it.
            if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;
            _valueA = InitDisplayDbVal;
            UpdateDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }
}
