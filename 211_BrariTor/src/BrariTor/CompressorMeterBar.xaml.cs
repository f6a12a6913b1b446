/*
 * Drives one level bar of a compressor meter display from live meter readings. One static
 * dispatcher timer is shared by every instance, and each bar attaches its tick handler while it is
 * loaded and visible and detaches it when unloaded or hidden. BarNo picks which entry of the bound
 * SingleMeterBars list the bar shows, and LargeScale picks the display type. Each tick turns the
 * entry's readings into a decibel value in currentDb, and UpdateBar maps that value to a pixel
 * offset written to levelRect. Visibility is decided only when SingleMeterBars changes, so BarNo
 * must be set before the list for the bar to appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace BrariTor
{
    internal partial class CompressorMeterBar
    {
        #region Private constants

        /// <summary>
        /// Starting decibel value for every reset, and also the ceiling of each tick's result,
        /// because the tick combines readings with Math.Min starting from this value.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0.0;
        private List<int> meterNumbers;

        #endregion // Private constants

        #region Construction and initialization
        public CompressorMeterBar()
        {
            meterNumbers = new List<int>();

            InitializeComponent();

            // The timer is static, so its interval is fixed by the first construction. It starts
            // at once and is not stopped here; instances only add and remove Tick handlers.
            if (s_refreshTimer == null)
            {
                // Building the refresh timer takes a pretty long time.
                // Therefore, we only do it once (when the first screen is built) and then
                // continuously reuse it.
                s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSlots.TeltanexContext.firstTimer);
                s_refreshTimer.IsEnabled = true;
            }

        }
        #endregion // Construction and Initialization

        #region Data Members

        private static System.Windows.Threading.DispatcherTimer s_refreshTimer = null;

        /// <summary>
        /// The default of -1 selects no entry, so MeterInfo returns null until an index inside the
        /// list is set.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),
            typeof(CompressorMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>),
            typeof(CompressorMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(
            "LargeScale",
            typeof(bool),
            typeof(CompressorMeterBar),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// Private copy of the bound list, cleared and refilled on every SingleMeterBars change.
        /// </summary>
        private List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>();
        private int barIndex;
        private double currentDb;
        private double barOffset;
        /// <summary>
        /// Stopwatch timestamp of the last write to levelRect. A value of 0 makes the next
        /// UpdateBar write unconditionally.
        /// </summary>
        private long lastUpdateTimestamp;
        private bool isLargeScale;
        /// <summary>
        /// Pixel height of barGrid. It stays 0 until the first render size change.
        /// </summary>
        private double barHeight;
        private MeterDisplayType displayType = MeterDisplayType.Tiny;

        /// <summary>
        /// Null whenever barIndex is outside meterBars, for example the default -1, or 3 with three
        /// entries.
        /// </summary>
        private PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if ((barIndex >= 0) && (barIndex < meterBars.Count))
                {
                    return meterBars[barIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The height is read before UpdateBar because the offset is computed in pixels of this
            // height.
            barHeight = barGrid.ActualHeight;
            UpdateBar();
        }

        #endregion Data Members

        #region Public methods and properties

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CompressorMeterBar io = (CompressorMeterBar)source;
            // Only stores the index; the bar is neither redrawn nor shown or hidden here.
            io.barIndex = io.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CompressorMeterBar io = (CompressorMeterBar)source;
            // Clearing first means a null or out-of-range list leaves no stale entries behind.
            io.meterBars.Clear();

            if (io.SingleMeterBars == null)
            {
                io.Visibility = Visibility.Collapsed;
                return;
            }

            io.meterBars.AddRange(io.SingleMeterBars.ToArray());
            if ((io.barIndex < 0) || (io.barIndex >= io.meterBars.Count))
            {
                io.Visibility = Visibility.Collapsed;
                return;
            }

            // A zero timestamp makes the elapsed-time test in UpdateBar pass, so the reset value
            // is written even if the offset did not change.
            io.lastUpdateTimestamp = 0;
            if (io.MeterInfo != null)
            {
                io.meterNumbers.Clear();
                foreach (var meterEntry in io.MeterInfo.MeterEntries)
                {
                    io.meterNumbers.Add(meterEntry.MeterNum);
                }
            }
            io.currentDb = INIT_DISPLAY_DB_VAL;
            io.UpdateBar();
            io.Visibility = Visibility.Visible;
        }

        public List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            CompressorMeterBar io = (CompressorMeterBar)source;

            io.isLargeScale = io.LargeScale;
            // The same currentDb maps differently under each display type, so the bar is redrawn
            // at once.
            io.displayType = io.isLargeScale ? MeterDisplayType.TinyLargeScale : MeterDisplayType.Tiny;
            io.UpdateBar();
        }

        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("CompressorMeterBar.RefreshTimerTick");
                double maxDb = INIT_DISPLAY_DB_VAL;
                // When the bar is hidden or has no entry, maxDb stays 0 and the bar is redrawn at
                // 0 dB.
                if ((MeterInfo != null) && this.IsVisible)
                {
                    foreach (var meterEntry in MeterInfo.MeterEntries)
                    {
                        double mval = MeterSlots.AddinLayout.AttachAssistant(meterEntry.MeterNum, meterEntry.MeterType);
                        double mvalDb;
                        // NaN, zero and negative readings count as 0 dB instead of the negative
                        // infinity Log10 would give.
                        if (double.IsNaN(mval) || (mval <= 0.0))
                        {
                            mvalDb = 0.0;
                        }
                        else
                        {
                            mvalDb = 20.0 * Math.Log10(mval);
                        }
                        // Keeps the lowest value: readings 0.5 and 0.25 give -6.02 and -12.04 dB,
                        // so the result is -12.04. Readings above 1 give positive dB, but the
                        // result never rises above 0.
                        maxDb = Math.Min(maxDb, mvalDb);
                    }

                }
                currentDb = maxDb;
                UpdateBar();
            }
            finally
            {
                // Runs even when reading a meter throws.
                ControlProviderPaneSite.DisableNode();
            }
        }

        private void UpdateBar()
        {
            // The result is scaled by barHeight as a fraction of the bar. With height 100, 0.3
            // gives 30 pixels and an offset of 70; 1.2 is clamped to 99, giving 1; a negative
            // value gives 100.
            double ctrl = MeterSlots.ComponentProvider.IncreasePane(currentDb, displayType);
            double ctrlHandle = ctrl * barHeight;
            // With barHeight 0 this gives -1, which the next clamp raises to 0, so the offset is
            // 0.
            ctrlHandle = Math.Min(ctrlHandle, barHeight - 1);
            ctrlHandle = Math.Max(ctrlHandle, 0);
            double newHandle = Math.Ceiling(barHeight - ctrlHandle);

            bool updatedVal = false;
            if (newHandle != barOffset)
            {
                barOffset = newHandle;
                updatedVal = true;
            }

            // Stopwatch.Frequency is ticks per second, so an unchanged offset is written again at
            // most once every 0.2 seconds.
            if (updatedVal || (Stopwatch.GetTimestamp() - lastUpdateTimestamp) > Stopwatch.Frequency * 0.2)
            {
                lastUpdateTimestamp = Stopwatch.GetTimestamp();
                levelRect.Value = barOffset;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The handler is attached only while visible. OnUnload and OnVisibilityChanged detach
            // it.
            if (this.IsVisible)
            {
                currentDb = INIT_DISPLAY_DB_VAL;
                UpdateBar();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            // Removing a handler that is not attached has no effect.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible resets the bar to 0 dB before ticks resume.
            if (this.IsVisible)
            {
                currentDb = INIT_DISPLAY_DB_VAL;
                UpdateBar();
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

        #endregion Public methods & properties
  }
}
