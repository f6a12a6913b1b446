/*
 * Drives one vertical meter bar that shows the lowest dB value among the selected bar's meter
 * entries, with 0 dB as the resting value. A static UI-thread timer shared by all instances polls
 * every reading on each tick and sets the displayed value directly, with no easing.
 * SingleMeterBars together with BarNo pick the entries and decide visibility. LargeScale switches
 * between two meter types that the provider uses to map dB to bar height. The Tick handler is
 * attached on load when visible and whenever the control becomes visible, and removed on unload or
 * when it becomes hidden.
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
    internal partial class RegistryManagerPaneSite
    {
        /// <summary>
        /// Resting value in dB; the tick starts from it and takes the minimum, so readings above 1,
        /// which give positive dB, never lift the value above 0.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0; // dB (not -43!)

        private readonly List<int> _additionalInfos;

        private double _average;
        private int _barNo;
        private double _barHeight;

        private bool _isLargeScale;
        /// <summary>
        /// Value shown by the bar, set straight from each tick's minimum; reset to 0 dB on load, on
        /// becoming visible and when a new list is assigned.
        /// </summary>
        private double _maxPoint;
        private List<SingleMeterBarInfo> _meterInfos = new List<SingleMeterBarInfo>();
        private long _refreshTimestamp;
        /// <summary>
        /// Shared by every instance and created by the first constructor; each instance only adds
        /// or removes its own Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer = null;
        /// <summary>
        /// Starts as OverviewMaxGr, matching LargeScale's default of false.
        /// </summary>
        private MeterDisplayType _meterType = MeterDisplayType.OverviewMaxGr;


        public RegistryManagerPaneSite()
        {
            _additionalInfos = new List<int>();

            InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // start event handling:
            if (s_refreshTimer == null)
            {
                s_refreshTimer= new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSlots.TeltanexContext.firstTimer);
                s_refreshTimer.IsEnabled = true;
            }
        }



        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo", typeof(int), typeof(RegistryManagerPaneSite),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(RegistryManagerPaneSite),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(
            "LargeScale", typeof(bool), typeof(RegistryManagerPaneSite),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// Null while BarNo holds its default of -1 or points past the list.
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
            var control = (RegistryManagerPaneSite) source;
            // Only caches the index; visibility is decided when SingleMeterBars is assigned.
            control._barNo = control.BarNo;
        }

        public int BarNo
        {
            get
            {
                return (int) GetValue(BarNoProperty);
            }

            set
            {
                SetValue(BarNoProperty, value);
            }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var gra = (RegistryManagerPaneSite)source;
            gra._meterInfos.Clear();
            if (gra.SingleMeterBars == null)
            {
                gra.Visibility = Visibility.Hidden;
                return;
            }

            // ToArray copies the references, so later edits to the bound list are ignored until
            // the property is set again.
            gra._meterInfos.AddRange(gra.SingleMeterBars.ToArray());

            if (gra._barNo < 0 || gra._barNo >= gra._meterInfos.Count)
            {
                gra.Visibility = Visibility.Hidden;
                return;
            }

            // Zero forces the next UpdateBar to write BarMark.
            gra._refreshTimestamp = 0;
            if (gra.MeterInfo != null)
            {
                gra._additionalInfos.Clear();
                foreach (var entry in gra.MeterInfo.MeterEntries)
                {
                    gra._additionalInfos.Add(entry.MeterNum);
                }
            }

            gra._maxPoint = 0;
            gra.UpdateBar();
            gra.Visibility = Visibility.Visible;
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
            }

            set
            {
                SetValue(SingleMeterBarsProperty, value);
            }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var gra = (RegistryManagerPaneSite) source;
            gra._isLargeScale = gra.LargeScale;
            // Chooses the meter type that UpdateBar passes to the provider to map dB to a fraction
            // of the height.
            gra._meterType = gra._isLargeScale ? MeterDisplayType.OverviewMaxGr57 : MeterDisplayType.OverviewMaxGr;
            gra.UpdateBar();
        }

        public bool LargeScale
        {
            get
            {
                return (bool)GetValue(LargeScaleProperty);
            }

            set
            {
                SetValue(LargeScaleProperty, value);
            }
        }


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Full pixel height that bar fractions scale; it is 0 before the first layout.
            _average = BarMid.ActualHeight;
            UpdateBar();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Paired with DisableNode in the finally block so that call runs even if polling
                // throws.
                ControlProviderPaneSite.CloseConfig("OverviewCompressorMeterBar.RefreshTimerTick");

                double maxing = INIT_DISPLAY_DB_VAL;
                if (MeterInfo != null && IsVisible)
                {
                    foreach (var entry in MeterInfo.MeterEntries)
                    {
                        var reading = MeterSlots.AddinLayout.AttachAssistant(entry.MeterNum, entry.MeterType);
                        double db;

                        // Zero, negative and NaN readings would make Log10 return negative
                        // infinity or NaN, so they count as 0 dB.
                        if (double.IsNaN(reading) || reading <= 0)
                        {
                            db = INIT_DISPLAY_DB_VAL;
                        }
                        else
                        {
                            // e.g. a reading of 0.5 gives about -6.02 dB, which Math.Min keeps
                            // over 0; a reading of 0.25 in another entry, about -12.04 dB, would
                            // win.
                            db = 20 * Math.Log10(reading);
                        }
                        maxing = Math.Min(maxing, db);
                    }
                }
                // Assigned directly, so the bar jumps to each tick's value; with nothing selected
                // or visible it returns to 0 dB.
                _maxPoint = maxing;
                UpdateBar();
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        private void UpdateBar()
        {
            var ratio = MeterSlots.ComponentProvider.IncreasePane(_maxPoint, _meterType);
            var height = ratio * _average;
            height = Math.Min(height, _average - 1.0);
            height = Math.Max(height, 0.0);
            // e.g. _average 120 and a fraction of 0.5 give height 60 and a value of 60; the caps
            // keep the value between 1 and _average.
            var newBarHeight = Math.Ceiling(_average - height);

            var barChanged = false;
            if (newBarHeight != _barHeight)
            {
                _barHeight = newBarHeight;
                barChanged = true;
            }

            // Frequency*0.2 is the tick count of 200 ms, so an unchanged height is rewritten at
            // most about five times a second.
            if (barChanged || (Stopwatch.GetTimestamp() - _refreshTimestamp) > Stopwatch.Frequency * 0.2)
            {
                _refreshTimestamp = Stopwatch.GetTimestamp();
                BarMark.Value = _barHeight;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A control loaded while hidden does not subscribe here; OnVisibilityChanged attaches
            // the handler once it becomes visible.
            if (IsVisible)
            {
                _maxPoint = INIT_DISPLAY_DB_VAL;
                UpdateBar();

                if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding detaches the handler so hidden bars stop polling; showing again resets to 0
            // dB before attaching.
            if (IsVisible)
            {
                _maxPoint = INIT_DISPLAY_DB_VAL;
                UpdateBar();

                if (s_refreshTimer != null) s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            else
            {
                if (s_refreshTimer != null) s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
