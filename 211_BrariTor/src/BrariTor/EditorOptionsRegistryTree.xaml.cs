/*
 * Drives one bar of an analog overview meter, with a single smoothed level and one overload flag.
 * A timer shared by all instances reads the meter entries of the selected bar on each tick,
 * converts the loudest to dB and eases the level toward it. It then redraws the bar cover and
 * publishes Overload. Scaling factors come from the display type set in SetDisplayType, which the
 * constructor and LargeScale changes both apply. BarNo must be set before SingleMeterBars, because
 * only the list change checks the index and sets visibility.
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
    /// <summary>
    /// Interaction logic for OverviewSignalMeterBar.xaml
    /// </summary>
    internal partial class EditorOptionsRegistryTree
    {
        /// <summary>
        /// The default of -1 means no bar is selected. Changing BarNo alone updates barIndex and
        /// does not re-check visibility.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof (int), typeof (EditorOptionsRegistryTree), new UIPropertyMetadata(-1,
                OnBarNoPropertyChanged));

        public static readonly
            DependencyProperty SingleMeterBarsProperty =
                DependencyProperty.Register("SingleMeterBars", typeof (List<SingleMeterBarInfo>),
                    typeof (EditorOptionsRegistryTree), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LargeScaleProperty =
            DependencyProperty.Register("LargeScale", typeof (bool), typeof (EditorOptionsRegistryTree),
                new UIPropertyMetadata(false, OnLargeScaleChanged));

        /// <summary>
        /// This has no public setter. UpdateOverload is the only writer, and it combines
        /// ShowOverload with the last tick's flag.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty =
            DependencyProperty.Register("Overload", typeof (bool), typeof (EditorOptionsRegistryTree),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowOverloadProperty =
            DependencyProperty.Register("ShowOverload", typeof (bool), typeof (EditorOptionsRegistryTree),
                new UIPropertyMetadata(false));
        private const double InitDisplayDbVal = -43.0d;
        private int barIndex;
        private MeterDisplayType displayType;
        private double levelExponent;
        private double levelGain;
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        private double dbLevel = InitDisplayDbVal;
        private double coveredHeight;
        private bool isOverload;
        /// <summary>
        /// Static and created once by the first instance. Every control adds its own Tick handler
        /// on load and removes it on unload.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Time the bar cover was last written, used to force a rewrite at least every 0.2 s while
        /// the value is unchanged.
        /// </summary>
        private long lastUpdateTimestamp;
        private long lastTickTimestamp;
        private double barHeight;


        /// <summary>
        /// Returns null for an index outside the copied list, so a tick reads nothing and the level
        /// falls toward the floor.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return barIndex >= 0 && barIndex < meterBars.Count
                    ? meterBars[barIndex]
                    : null;
            }
        }

        public EditorOptionsRegistryTree()
        {
            // Called before InitializeComponent so the scaling fields are ready before any
            // XAML-set property triggers a redraw.
            SetDisplayType(MeterDisplayType.Analog);

            InitializeComponent();

            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(QueueSetRegistryTree.variableCountAndcancelInitialized),
                    IsEnabled = true
                };
            }
        }


        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sender = (EditorOptionsRegistryTree)source;

            sender.barIndex = sender.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var sender = (EditorOptionsRegistryTree) source;

            // The bound list is snapshotted, so later edits to it are ignored until the property
            // is reassigned.
            sender.meterBars.Clear();

            if (sender.SingleMeterBars == null)
            {
                sender.Visibility = Visibility.Hidden;
                return;
            }

            sender.meterBars.AddRange(sender.SingleMeterBars.ToArray());

            // With the default BarNo of -1, the bar stays hidden.
            if (sender.barIndex < 0 || sender.barIndex >= sender.meterBars.Count)
            {
                sender.Visibility = Visibility.Hidden;
                return;
            }

            // Zeroing the timestamp makes the next unchanged redraw rewrite the cover at once,
            // since any current timestamp exceeds 0.2 s past 0.
            sender.lastUpdateTimestamp = 0;

            sender.dbLevel = InitDisplayDbVal;
            sender.UpdateDisplay();

            sender.Visibility = Visibility.Visible;
        }


        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>) GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var oms = (EditorOptionsRegistryTree) source;

            // The scaling factors are recomputed for the Analog type before the redraw.
            oms.SetDisplayType(MeterDisplayType.Analog);

            oms.UpdateDisplay();
        }

        public bool LargeScale
        {
            get { return (bool) GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }

        public bool Overload
        {
            get { return (bool) GetValue(OverloadProperty); }
        }

        public bool ShowOverload
        {
            get { return (bool) GetValue(ShowOverloadProperty); }
            set { SetValue(ShowOverloadProperty, value); }
        }
        
		private void SetDisplayType(MeterDisplayType _peakHoldMode)
        {
            displayType = _peakHoldMode;
            // Both factors come from the dB values for the type, raised as powers of ten. They are
            // passed with each reading into ConnectWindow before the log conversion.
            levelExponent = Math.Pow(10, 0.05 * FunctionServiceRegistryTree.PublishDockingPane(displayType));

            levelGain = Math.Pow(10, 0.05 * FunctionServiceRegistryTree.AllocateNode(displayType));
        }

	    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
	    {
	        base.OnRenderSizeChanged(sizeInfo);

	        // Before the first layout, barHeight is 0, and UpdateBar then clamps the drawn height
	        // to 0.
	        barHeight = barBorder.ActualHeight;

	        UpdateDisplay();
	    }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            var updatedvalues = InitDisplayDbVal;


            // The flag is cleared on every tick, so Overload drops as soon as no entry reports it
            // or the bar is hidden.
            isOverload = false;

            if (MeterInfo != null && IsVisible)
            {
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double val = EditorSerializerRegistryTree.JoinAspect(meterEntry);

                    double updatedvalue;

                    // A NaN or non-positive reading becomes the -43 dB floor, because its log is
                    // undefined.
                    if (double.IsNaN(val) || val <= 0)
                    {
                        updatedvalue = InitDisplayDbVal;
                    }
                    else
                    {
                        updatedvalue = 20*Math.Log10(TextFileInvokerStubLoader.ConnectWindow<double>(val, levelExponent, levelGain));
                    }

                    updatedvalues = Math.Max(updatedvalues,  updatedvalue);

                    // The flag latches on the first entry that reports it. Later entries are not
                    // asked.
                    if (!isOverload)
                    {
                        isOverload = EditorSerializerRegistryTree.InsertPane(meterEntry);
                    }
                }
            }

            long timestamp = Stopwatch.GetTimestamp();
            // Elapsed seconds since the last tick scale the per-second rate. The first tick sees a
            // huge interval, because lastTickTimestamp starts at 0.
            double elapsedTime = (double) (timestamp - lastTickTimestamp)/(double) Stopwatch.Frequency;
            lastTickTimestamp = timestamp;

            bool increasing = updatedvalues >= dbLevel;
            double dbui_rate = FunctionServiceRegistryTree.ListMemory(increasing, dbLevel, displayType);
            dbui_rate *= elapsedTime;

            // The step is clamped to the gap, so the level never passes the target. For example,
            // with a gap of 15 dB and a scaled step of 30 dB, the level lands exactly on the
            // target.
            if (increasing)
                dbui_rate = Math.Min(dbui_rate, updatedvalues - dbLevel);
            else
                dbui_rate = Math.Max(dbui_rate, updatedvalues - dbLevel);

            dbLevel += dbui_rate;


            UpdateDisplay();


        }

        private void UpdateBar()
        {
            double tempValue1 = FunctionServiceRegistryTree.SplitStub(dbLevel, displayType);

            // For example, a barHeight of 120 and a normalized 0.25 give 30 pixels lit and a cover
            // of 90, after clamping the lit part to the range 0 to 119.
            double tempValue2 = tempValue1 * barHeight;

            tempValue2 = Math.Min(tempValue2, barHeight - 1);
            tempValue2 = Math.Max(tempValue2, 0);
            double tempValue3 = Math.Ceiling(barHeight - tempValue2);

            bool updateNeeded = false;

            if (tempValue3 != coveredHeight)
            {
                coveredHeight = tempValue3;
                updateNeeded = true;
            }

            if (updateNeeded)
            {
                lastUpdateTimestamp = Stopwatch.GetTimestamp();
                barCover.Value = coveredHeight;
            }
            else
            {
                long timestamp = Stopwatch.GetTimestamp();
                // Stopwatch.Frequency is ticks per second, so this allows 0.2 s between forced
                // rewrites.
                double squelch = Stopwatch.Frequency * 0.2;
                if (timestamp - lastUpdateTimestamp > squelch)
                {
                    lastUpdateTimestamp = timestamp;
                    // ensures the value doesn't get 'stuck'
                    barCover.Value = coveredHeight;
                }
            }
        }

	    private void UpdateOverload()
	    {
	        bool newValue = ShowOverload && isOverload;

	        // Written only on change, so bindings are not notified on every tick.
	        if (Overload != newValue)
	        {
	            SetValue(OverloadProperty, newValue);
	        }
	    }

	    private void UpdateDisplay()
	    {
            UpdateBar();
            UpdateOverload();
	    }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The handler is added whether or not the control is visible. Hidden bars still tick,
            // but MeterInfo reads are skipped while IsVisible is false.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
            dbLevel = InitDisplayDbVal;
            UpdateDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }
    }
}
