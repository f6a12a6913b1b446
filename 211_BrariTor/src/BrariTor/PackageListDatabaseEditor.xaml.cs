using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Constants;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
    internal partial class PackageListDatabaseEditor : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the BarNo dependency property
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
                                                                            "BarNo",
                                                                            typeof(int),
                                                                            typeof(PackageListDatabaseEditor),
                                                                            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>
        /// Identifies the SingleMeterBars dependency property
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars",
                                                                                      typeof(List<SingleMeterBarInfo>),
                                                                                      typeof(PackageListDatabaseEditor),
                                                                                      new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        /// <summary>
        /// Identifies the LargeScale dependency property
        /// </summary>
        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register("LargeScale",
                                                                                      typeof(bool),
                                                                                      typeof(PackageListDatabaseEditor),
                                                                                      new UIPropertyMetadata((false), OnLargeScaleChanged));

        /// <summary>
        /// Identifies the Overload dependency property
        /// </summary>
        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register("Overload",
                                                                                   typeof(bool),
                                                                                   typeof(PackageListDatabaseEditor),
                                                                                   new UIPropertyMetadata((false)));

         /// <summary>
        /// Identifies the ShowOverload dependency property
        /// </summary>
        public static readonly DependencyProperty ShowOverloadProperty = DependencyProperty.Register("ShowOverload",
                                                                                   typeof(bool),
                                                                                   typeof(PackageListDatabaseEditor),
                                                                                   new UIPropertyMetadata((false)));

        #endregion  // Overriden Dependency Properties

        #region Properties

        /// <summary>
        /// Get the meter info
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (_barNo >= 0 && _barNo < _singleMeterBars.Count)
                {
                    return _singleMeterBars[_barNo];
                }
                return null;
            } 
        }

        /// <summary>
        /// Get / Set the index of the meter
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Cached in a field for use by MeterInfo and the tick.
            PackageListDatabaseEditor soundPane = (PackageListDatabaseEditor)source;
        
            soundPane._barNo = soundPane.BarNo;
            if (soundPane.MeterInfo != null)
            {
                soundPane._refreshTimestamp = 0;
                soundPane.CopyWindow();
                soundPane.Visibility = Visibility.Visible;
            }
        }
        public int BarNo
        {
            get
            { 
                return (int)GetValue(BarNoProperty); 
            }
            set
            { 
                SetValue(BarNoProperty, value); 
            }
        }

        /// <summary>
        /// Gets or sets the list of import bars
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PackageListDatabaseEditor controlsSignalMeterBar = (PackageListDatabaseEditor)source;

            controlsSignalMeterBar._singleMeterBars.Clear();
            if (controlsSignalMeterBar.SingleMeterBars == null)
            {
                controlsSignalMeterBar.Visibility = Visibility.Collapsed;
                return;
            }
            // Copied, so later changes to the bound list are not seen until the property is set
            // again.
            controlsSignalMeterBar._singleMeterBars.AddRange(controlsSignalMeterBar.SingleMeterBars.ToArray());

            if (controlsSignalMeterBar._barNo < 0 || controlsSignalMeterBar._barNo >= controlsSignalMeterBar._singleMeterBars.Count)
            {
                controlsSignalMeterBar.Visibility = Visibility.Collapsed;
                return;
            }
            
            // force an instant update
            controlsSignalMeterBar._refreshTimestamp = 0;
            controlsSignalMeterBar._peakLevelDb = _initDisplayDbValue;

            controlsSignalMeterBar.CopyWindow();

            controlsSignalMeterBar.Visibility = Visibility.Visible;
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

        /// <summary>
        /// Gets or sets whether the large or small bar should be displayed
        /// </summary>
        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PackageListDatabaseEditor overviewSoundPane = (PackageListDatabaseEditor)source;

            // Both scale settings use ShortTerm, so LargeScale only triggers a recompute and
            // redraw.
            overviewSoundPane.GenerateStore(MeterDisplayType.ShortTerm);

            overviewSoundPane.CopyWindow();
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



        /// <summary>
        /// Get the value of the Overload property
        /// </summary>
        public bool Overload
        {
            get
            {
                return (bool)GetValue(OverloadProperty);
            }
        }

        /// <summary>
        /// Enable the overload
        /// </summary>
        public bool ShowOverload
        {
            get
            {
                return (bool)GetValue(ShowOverloadProperty);
            }
            set
            {
                SetValue(ShowOverloadProperty, value);
            }
        }

        #endregion
        #region Constructor

        public PackageListDatabaseEditor()
        {
            // Must run before InitializeComponent so the scale range is set before any size-change
            // or tick callback uses it.
            GenerateStore(MeterDisplayType.ShortTerm);
            InitializeComponent();
            
            // Aliased edges keep the overlay height on whole pixels without soft edges.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.METER_UPDATE_MS),
                    IsEnabled = true
                };
            }
        }
        #endregion  // Constructor

        #region Private methods

        /// <summary>
        /// Defines the common elements for between small and large scale bars
        /// </summary>
        private void GenerateStore(MeterDisplayType displayType)
        {
            // define the display type to be used by this Overview Signal Meter
            _meterDisplayType = displayType;

            // calculate bottom end of meter as a linear level
            _minMeterLevelDb = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(_meterDisplayType));

            // calculate top end of meter as a linear level
            _maxMeterLevelDb = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(_meterDisplayType));

        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _totalHeight = OverlappingMask.ActualHeight;

            this.CopyWindow();
        }

        /// <summary>
        /// updates drawing currently
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double newSamplePeakLevelDb = _initDisplayDbValue;
            // The flag is cleared every tick, so Overload only reflects the current reading, with
            // no hold time.
            _overloadedLocal = false;
            if (MeterInfo != null && IsVisible)
            {
                // determine max Peak Level
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double peakLevel = MeterSlots.GetRawMeterValue(meterEntry);
                    double db;
                    if (Double.IsNaN(peakLevel) ||
                        peakLevel <= 0)
                    {
                        db = _initDisplayDbValue;
                    }
                    else
                    {
                        // Clamped to the linear scale range from GenerateStore before conversion.
                        db = 20 * Math.Log10(RangeLimitHelper.RangeLimit(peakLevel, _minMeterLevelDb, _maxMeterLevelDb));
                    }
                    newSamplePeakLevelDb = Math.Max(newSamplePeakLevelDb, db); // determine max Peak Level

                    // latch overload
                    if (!_overloadedLocal)
                    {
                        _overloadedLocal = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            // update time stamp
            long timeNow = Stopwatch.GetTimestamp();
            // The first tick after start sees a zero timestamp, so the large delta lets the bar
            // jump straight to the target.
            double deltaTime = (double)(timeNow - _refTimestamp) / (double)Stopwatch.Frequency;
            _refTimestamp = timeNow;

            // update actual level
            bool increasing = (newSamplePeakLevelDb >= _peakLevelDb);

            double deltaDb = MeterTableScale.GetScaledDeltaDb(increasing,
                                                              _peakLevelDb,
                                                              _meterDisplayType);

            // scale by time
            deltaDb *= deltaTime;

            if (increasing)
            {
                // Limits the step so the level never overshoots the target.
                deltaDb = Math.Min(deltaDb, newSamplePeakLevelDb - _peakLevelDb);
            }
            else
            {
                deltaDb = Math.Max(deltaDb, newSamplePeakLevelDb - _peakLevelDb);
            }
            _peakLevelDb += deltaDb;
            
            this.CopyWindow();
        }

        /// <summary>
        /// Fills the meter according to the current portion
        /// </summary>
        private void SaveTreeNode()
        {
            // convert c to a height 
            double barHeight = MeterTableScale.GetMeterFill(_peakLevelDb, _meterDisplayType) * _totalHeight;

            // Keeps at least one pixel unfilled and prevents negative heights.
            barHeight = Math.Min(barHeight, _totalHeight - 1);
            barHeight = Math.Max(barHeight, 0);
            
            // store percentage
            double newBarHeight = Math.Ceiling(_totalHeight - barHeight);

            bool refreshRenderOptions = false;
            if (newBarHeight != _previousBarHeight)
            {
                _previousBarHeight = newBarHeight;
                refreshRenderOptions = true;
            }

            // The overlay is updated when the pixel height changes, and otherwise at least every
            // 0.2 s.
            if (refreshRenderOptions ||
                ((double)(Stopwatch.GetTimestamp() - _refreshTimestamp)) > (double)Stopwatch.Frequency * 0.2)
            {
                _refreshTimestamp = Stopwatch.GetTimestamp();
                
                topOverlay.Value = _previousBarHeight;
            }
        }


        /// <summary>
        /// Updates the overload on the meter
        /// </summary>
        private void ReplaceResource()
        {
            // No overload is reported unless ShowOverload is set, whatever the meter slots say.
            bool newOverload = ShowOverload && _overloadedLocal;
            // Only writes when the value changes, so bindings are notified only on transitions.
            if (Overload != newOverload)
            {
                SetValue(OverloadProperty, newOverload);
            }
        }

        /// <summary>
        /// Updates the meter and the overload
        /// </summary>
        private void CopyWindow()
        {
            SaveTreeNode();
            ReplaceResource();
        }

        /// <summary>
        /// Start updating the meter
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Unlike the other bar, this one subscribes regardless of visibility; the tick still
            // skips metering while hidden.
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += s_refreshTimer_Tick;   
            }
            _peakLevelDb = _initDisplayDbValue;
            CopyWindow();
        }

        /// <summary>
        /// Stop updating the meter
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;               
            }
        }
        #endregion
        #region Members
        private double _previousBarHeight = 0;
        private int _barNo = -1;
        private readonly List<SingleMeterBarInfo> _singleMeterBars = new List<SingleMeterBarInfo>();
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Controls the meter level refresh rate
        /// </summary>
        private long _refreshTimestamp;

        /// <summary>
        /// Controls the actual meter level vs time
        /// </summary>
        private long _refTimestamp;

        /// <summary>
        /// actual bar height in pixels
        /// </summary>
        private double _totalHeight;

        /// <summary>
        /// used to store the actual value on the meter in dB
        /// </summary>
        double _peakLevelDb = _initDisplayDbValue;

        /// <summary>
        ///The display type for this bar
        /// </summary>
        MeterDisplayType _meterDisplayType;
        
        /// <summary>
        /// The minimum linear level of the meter
        /// </summary>
        double _minMeterLevelDb;
        
        /// <summary>
        /// The maximum linear level of the meter
        /// </summary>
        double _maxMeterLevelDb;
        
        /// <summary>
        /// Initialisation value for the dB display.  Set to a negative value,
        /// so when the meter slots are all off it will travel downwards rather than sitting full
        /// </summary>
        private const double _initDisplayDbValue = -43;
       
        /// <summary>
        /// Local overload (without any timeout)
        /// </summary>
        bool _overloadedLocal = false;
        #endregion Members
    }
}
