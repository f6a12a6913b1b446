/*
 * Drives a signal meter bar that shows the level of one entry, chosen by BarNo from the
 * SingleMeterBars list, with a peak-hold marker and two overload lamps. A static DispatcherTimer
 * is created by the first instance and ticks every METER_UPDATE_MS. Each loaded, visible instance
 * hooks its tick handler, which reads every MeterEntry of the chosen bar through MeterSlots and
 * converts the loudest reading to dB. The handler then eases the displayed level toward that
 * reading at a time-scaled rate and updates a 6 dB overload latch. CleanLine turns these fields
 * into overlay heights, a marker margin and lamp visibility. Row heights are cached on resize, and
 * a BarNo or list change snapshots the list, resets the level and collapses the control when the
 * index is out of range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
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
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class ClientEditorDatabaseEditor : UserControl
    {
        #region Constructor

        public ClientEditorDatabaseEditor()
        {
            InitializeComponent();

            // The timer is static, so only the first instance creates it and all instances share
            // its tick. As a DispatcherTimer it raises Tick on the dispatcher of the thread that
            // created it, and it keeps running when instances unhook in OnUnload or
            // OnVisibilityChanged.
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

        #region Dependancy Properties


        /// <summary>
        /// Identifies the BarNo dependency property
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
                                            "BarNo",
                                            typeof(int),
                                            typeof(ClientEditorDatabaseEditor),
                                            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));


        /// <summary>
        /// Identifies the for SingleMeterBars dependency property
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars",
                                                                            typeof(List<SingleMeterBarInfo>),
                                                                            typeof(ClientEditorDatabaseEditor),
                                                                            new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));


        /// <summary>
        /// Identifies the Overload dependency property
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register("Overload0dB",
                                                                                   typeof(bool),
                                                                                   typeof(ClientEditorDatabaseEditor),
                                                                                   new UIPropertyMetadata((false)));


        /// <summary>
        /// Identifies the Overload dependency property
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register("Overload6dB",
                                                                                   typeof(bool),
                                                                                   typeof(ClientEditorDatabaseEditor),
                                                                                   new UIPropertyMetadata((false)));



        /// <summary>
        /// Identifies the PeakHoldVisibility dependency property
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register("PeakHoldVisibility",
                                                                                   typeof(Visibility),
                                                                                   typeof(ClientEditorDatabaseEditor),
                                                                                   new UIPropertyMetadata((Visibility.Visible), OnPeakHoldVisibilityChanged));


        #endregion


        #region Public Properties
        /// <summary>
        /// Get the meter info
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                // The BarNo default of -1, or an index at or past the end of the cached list,
                // yields null. The tick handler then reads no slots and the level eases toward -43
                // dB.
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
            ClientEditorDatabaseEditor soundPane = (ClientEditorDatabaseEditor)source;

            // _barNo is the copy the rest of the class reads, and it is set before the list
            // callback runs below because that callback range-checks against it.
            soundPane._barNo = soundPane.BarNo;

            // Re-evaluate visibility and the displayed bar against the current list.
            if (soundPane.SingleMeterBars != null)
            {
                // The BarNo change arguments are passed on, but the list callback ignores them; it
                // rebuilds the snapshot and reruns the range check with the new index.
                OnSingleMeterBarsPropertyChanged(source, e);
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
            ClientEditorDatabaseEditor controlsSignalMeterBar = (ClientEditorDatabaseEditor)source;

            // The bound list is copied through ToArray, so items later added to or removed from it
            // are not seen until the property is set again.
            controlsSignalMeterBar._singleMeterBars.Clear();
            if (controlsSignalMeterBar.SingleMeterBars == null)
            {
                controlsSignalMeterBar.Visibility = Visibility.Collapsed;
                return;
            }
            controlsSignalMeterBar._singleMeterBars.AddRange(controlsSignalMeterBar.SingleMeterBars.ToArray());

            // A BarNo outside the list hides the control; a later BarNo change rechecks it
            // against the current list.
            if (controlsSignalMeterBar._barNo < 0 || controlsSignalMeterBar._barNo >= controlsSignalMeterBar._singleMeterBars.Count)
            {
                // Example: with three bars, BarNo 3 or the default -1 collapses here, while 0 to 2
                // passes.
                controlsSignalMeterBar.Visibility = Visibility.Collapsed;
                return;
            }
            
            // force an instant update
            controlsSignalMeterBar._instantOverloadResetStopwatch = 0;
            // With the stopwatch at zero, the 6 dB hold is measured from timestamp zero instead of
            // from the last loud tick. A latched 6 dB lamp can then clear on the next quiet tick
            // unless the hold is endless. The eased level restarts from -43 dB.
            controlsSignalMeterBar._actualDBLevel = _initDisplayDbValue;

            // Redraws at once, so the reset level shows before the next timer tick.
            controlsSignalMeterBar.CleanLine();
            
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
        /// Get the value of the Overload property
        /// </summary>
        public bool Overload0dB
        {
            get
            {
                return (bool)GetValue(Overload0dBProperty);
            }
        }

        /// <summary>
        /// Get the value of the Overload property
        /// </summary>
        public bool Overload6dB
        {
            get
            {
                return (bool)GetValue(Overload6dBProperty);
            }
        }


        /// <summary>
        /// Peak Hold Visibility
        /// </summary>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ClientEditorDatabaseEditor soundControl = (ClientEditorDatabaseEditor)source;

            soundControl._peakHoldVisible = soundControl.PeakHoldVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets the whether the peak hold section of the signal bar is visible or not
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get
            {
                return (Visibility)GetValue(PeakHoldVisibilityProperty);
            }
            set
            {
                SetValue(PeakHoldVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Reads and writes the eased level directly. A write does not redraw, and the next tick
        /// eases from the written value toward the measured peak.
        /// </summary>
        public double DbLevel
        {
            get
            {
                return _actualDBLevel;
            }
            set
            {
                _actualDBLevel = value;
            }
        }
        #endregion

        #region Private methods

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Row heights are cached because SetMeterValue splits the covered height at
            // _bottomRowHeight and SetPeakValue switches markers at _topRowHeight. Until the first
            // layout pass all three stay 0.
            _topRowHeight = TopRow.ActualHeight;
            _bottomRowHeight = BottomRow.ActualHeight;
            _totalHeight = _topRowHeight + _bottomRowHeight;

            // Pixel heights scale with _totalHeight, so the current level is redrawn at the new
            // size.
            this.CleanLine();


        }

        /// <summary>
        /// Updates the display
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {

            //check for new max level
            double newSamplePeakLevelDb = _initDisplayDbValue;
            // Both peaks start at -43 dB, so with no bar, a hidden control or all slots silent,
            // the level eases down toward that floor.
            double peakHoldPeakLevelDb = _initDisplayDbValue;

            if (MeterInfo != null && IsVisible)
            {
                // The flag is rebuilt from the slots each tick, so the 0 dB lamp has no hold. When
                // MeterInfo is null or the control is hidden, the flag keeps its previous value.
                _instantOverloadOn = false;
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    // get sample peak
                    double[] meterValues = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
                    // Element 0 drives the bar and element 1 the peak marker, both as linear
                    // values. Zero, negative or NaN readings map to -43 dB before any logarithm is
                    // taken.
                    double sampleDbValue;
                    if (Double.IsNaN(meterValues[0]) || meterValues[0] <= 0)
                    {
                        sampleDbValue = _initDisplayDbValue;
                    }
                    else
                    {
                        // The bar value is clamped to the scale's linear limits before conversion,
                        // so its dB stays within MinScaleVal..MaxScaleVal. Example: a linear 0.5
                        // inside the range gives 20·log10(0.5) ≈ -6.02 dB.
                        sampleDbValue = 20 * Math.Log10(RangeLimitHelper.RangeLimit(meterValues[0], _minMeterLevelDb, _maxMeterLevelDb));
                    }

                    
                    // get peak hold peak
                    double peakHoldDbValue;
                    if (Double.IsNaN(meterValues[1]) || meterValues[1] <= 0)
                    {
                        peakHoldDbValue = _initDisplayDbValue;
                    }
                    else
                    {
                        // The marker value is converted without clamping, so it can pass the scale
                        // top; for example, 2.0 gives about +6.02 dB.
                        peakHoldDbValue = 20 * Math.Log10(meterValues[1]);
                    }

                    // check for new max level
                    newSamplePeakLevelDb = Math.Max(newSamplePeakLevelDb, sampleDbValue);
                    // With several entries, the loudest one wins for both the bar and the marker.
                    peakHoldPeakLevelDb = Math.Max(peakHoldPeakLevelDb, peakHoldDbValue);

                    if (!_instantOverloadOn)
                    {
                        // Overload is ORed across entries; once one entry reports it, the
                        // remaining entries are not queried for it.
                        _instantOverloadOn = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }

            #region overload tracking

            // update time stamp
            long timeNow = Stopwatch.GetTimestamp();
            // Elapsed time is measured in seconds since the previous tick from any caller,
            // including the direct call in OnVisibilityChanged. The first tick measures from
            // timestamp zero because _refTimestamp starts at 0.
            double deltaTime = (double)(timeNow - _refTimestamp) / (double)Stopwatch.Frequency;
            _refTimestamp = timeNow;

            // update actual level
            bool increasing = (newSamplePeakLevelDb >= _actualDBLevel);

            double deltaDb = MeterTableScale.GetScaledDeltaDb(increasing,
                                                              _actualDBLevel,
                                                              DisplayType);

            // scale by time
            deltaDb *= deltaTime;

            // The clamp keeps the time-scaled step from passing the new peak. Example: level -20
            // dB, new peak -10 dB, a scaled rate of 100 dB/s and 0.05 s elapsed give a 5 dB step
            // to -15 dB. After 0.2 s, the 20 dB step is cut to 10 dB and the level lands on -10
            // dB.
            if (increasing)
            {
                deltaDb = Math.Min(deltaDb, newSamplePeakLevelDb - _actualDBLevel);
            }
            else
            {
                // Here the gap to the new peak is negative, and taking the larger value stops a
                // downward step from going below that peak.
                deltaDb = Math.Max(deltaDb, newSamplePeakLevelDb - _actualDBLevel);
            }
            _actualDBLevel += deltaDb;

            // The marker never sits below the eased level, so it rides on top of the bar whenever
            // the held peak is lower.
            _peakLevelDb = Math.Max(peakHoldPeakLevelDb, _actualDBLevel);

            // check for overload stopwatch latch
            if (newSamplePeakLevelDb >= 6)
            {
                // Only a bar peak of 6 dB or more sets the latch, and each such tick restarts the
                // hold. That peak is clamped to the scale top, so a scale whose maximum is below 6
                // dB never sets it.
                _instantOverloadResetOn = true;
                _instantOverloadResetStopwatch = timeNow;
            }
            else
            {
                if (_instantOverloadResetOn)
                {
                    // A configured duration of 61 is treated as an endless hold by using
                    // int.MaxValue seconds instead.
                    bool infiniteHoldDuration = MeterSettings.Instance.OverloadHoldDuration == 61;
                    // Durations are seconds converted to Stopwatch ticks. Example: a duration of 3
                    // clears the latch on the first quiet tick more than 3 s after the last loud
                    // one.
                    if (timeNow - _instantOverloadResetStopwatch > Stopwatch.Frequency * ((infiniteHoldDuration) ? int.MaxValue : MeterSettings.Instance.OverloadHoldDuration))
                    {
                        _instantOverloadResetOn = false;
                    }
                }
            }

            #endregion // overload tracking
            
            this.CleanLine();
            
        }

        /// <summary>
        /// Fills the meter according to the current portion
        /// </summary>
        private void SetMeterValue()
        {
            // GetMeterFill maps the eased dB level to a fill portion on the SamplePeak scale,
            // which is then multiplied by the bar height.
            double newPortion = MeterTableScale.GetMeterFill(_actualDBLevel, DisplayType);
            _currentPortion = newPortion;

            // convert c to a height 
            double barHeight = newPortion * _totalHeight;

            // The fill is kept between 0 and one pixel short of full, so the covered height
            // computed next is at least 1 pixel once the bar has a nonzero height.
            if (barHeight > _totalHeight - 1)
            {
                barHeight = _totalHeight - 1;
            }
            if (barHeight < 0)
            {
                barHeight = 0;
            }

            // store percentage
            double newBarHeight = Math.Ceiling(_totalHeight - barHeight);

            // newBarHeight is the covered part from the top in whole pixels. Returning when it is
            // unchanged avoids rewriting the overlays on every tick.
            if (newBarHeight == _refBarHeight)
            {
                return;
            }
            _refBarHeight = newBarHeight;

            // Covered height up to _bottomRowHeight goes into TopShadow and any excess into
            // TopOverlay. Example: with rows of 30 and 70 px, fill 0.1 covers 90, so TopShadow is
            // 70 and TopOverlay 20. Fill 0.4 covers 60, so TopShadow is 60 and TopOverlay 0.
            if (_refBarHeight > _bottomRowHeight)
            {
                TopShadow.Value = _bottomRowHeight;
                TopOverlay.Value = _refBarHeight - _bottomRowHeight;
                return;
            }

            TopShadow.Value = _refBarHeight;
            TopOverlay.Value = 0;
        }

        /// <summary>
        /// Fills the meter according to the current portion
        /// </summary>
        private void SetPeakValue()
        {
            // With peak hold off, neither marker is touched, so both keep their last margin and
            // opacity.
            if (_peakHoldVisible)
            {
                // convert c to a height 
                double peakHeight = MeterTableScale.GetMeterFill(_peakLevelDb, DisplayType) * _totalHeight - 1;
                if (peakHeight < 0)
                {
                    peakHeight = 0;
                }

                // Marker heights within the top row height use TopPeak; taller ones use
                // BottomPeak, offset by the top row height. Example: with rows of 30 and 70 px,
                // fill 0.2 gives 19 on TopPeak. Fill 0.5 gives 49, which puts BottomPeak at margin
                // 19.
                if (peakHeight <= _topRowHeight - 1)
                {
                    // Opacity shows one marker and hides the other, and the margin is only
                    // reassigned when it differs from the last one applied.
                    if (_peakMargin.Bottom != peakHeight)
                    {
                        BottomPeak.Opacity = 0;
                        TopPeak.Opacity = 1;
                        // Thickness is a struct, so the edited _peakMargin must be assigned back
                        // to Margin to take effect; Left and Right stay at 2.
                        _peakMargin.Bottom = peakHeight;
                        TopPeak.Margin = _peakMargin;
                    }
                } 
                else
                {
                    if (_peakMargin.Bottom != peakHeight - _topRowHeight)
                    {
                        BottomPeak.Opacity = 1;
                        TopPeak.Opacity = 0;
                        _peakMargin.Bottom = peakHeight - _topRowHeight;
                        BottomPeak.Margin = _peakMargin;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the overload on the meter
        /// </summary>
        private void SetOverloads()
        {
            if (_instantOverloadOn)
            { 
                // Visibility is written only on change, and Hidden keeps each lamp's layout space
                // while it is off.
                if (OverloadIndicator0dB.Visibility != Visibility.Visible)
                {
                    OverloadIndicator0dB.Visibility = Visibility.Visible;
                    OverloadIndicatorGlow0dB.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (OverloadIndicator0dB.Visibility != Visibility.Hidden)
                {
                    OverloadIndicator0dB.Visibility = Visibility.Hidden;
                    OverloadIndicatorGlow0dB.Visibility = Visibility.Hidden;
                }
            }
            // The state is exposed through the getter-only Overload0dB property each tick; writing
            // an unchanged value raises no property change.
            this.SetValue(Overload0dBProperty, _instantOverloadOn);

            // The 6 dB lamp follows the latch, so it stays lit for the hold duration after the
            // last loud tick.
            if (_instantOverloadResetOn)
            {
                if (OverloadIndicator6dB.Visibility != Visibility.Visible)
                {
                    OverloadIndicator6dB.Visibility = Visibility.Visible;
                    OverloadIndicatorGlow6dB.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (OverloadIndicator6dB.Visibility != Visibility.Hidden)
                {
                    OverloadIndicator6dB.Visibility = Visibility.Hidden;
                    OverloadIndicatorGlow6dB.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload6dBProperty, _instantOverloadResetOn);

        }


        private void CleanLine()
        {
            // Redraws from the stored fields only and reads no slots, so resize and list changes
            // redraw without advancing the level.
            SetMeterValue();
            SetPeakValue();
            SetOverloads();
        }

        /// <summary>
        /// Happens when the control is loaded
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The levels are reset and the handler hooked only when the control is visible at
            // load; otherwise OnVisibilityChanged hooks it once the control becomes visible.
            if (IsVisible)
            {
                _actualDBLevel = _initDisplayDbValue;
                _peakLevelDb = _initDisplayDbValue;

                CleanLine();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Unloaded event handler
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Happens when the visibility changes
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming visible, one tick runs at once (the handler ignores its null arguments)
            // and then the shared timer is hooked. Hiding the control unhooks it, so hidden bars
            // are not updated.
            if (IsVisible)
            {
                // refresh immediately
                s_refreshTimer_Tick(sender, null);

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
        #endregion
        #region Private Members
        /// <summary>
        /// Bar number to display
        /// </summary>
        int _barNo = -1;
        
        /// <summary>
        /// The full list of bars to pick from
        /// </summary>
        readonly List<SingleMeterBarInfo> _singleMeterBars = new List<SingleMeterBarInfo>();
        
        /// <summary>
        /// The internal timer to control frequency of painting
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// The display type for this bar
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.SamplePeak;

        /// <summary>
        /// The minimum linear level of the meter
        /// </summary>
        private readonly double _minMeterLevelDb = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));

        /// <summary>
        /// The maximum linear level of the meter
        /// </summary>
        private readonly double _maxMeterLevelDb = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));

        /// <summary>
        /// Initialisation value for the dB display.  Set to a negative value,
        /// so when the meter slots are all off it will travel downwards rather than sitting full
        /// </summary>
        private const double _initDisplayDbValue = -43;
        /// <summary>
        /// Stopwatch to reset overload
        /// </summary>
        long _instantOverloadResetStopwatch = 0;

        /// <summary>
        /// Reset overload
        /// </summary>
        bool _instantOverloadResetOn = false;

        /// <summary>
        /// Overload reported by the meter slots
        /// </summary>
        bool _instantOverloadOn = false;


        /// <summary>
        /// These are pixel sizes cached in OnRenderSizeChanged, and _totalHeight is the sum of the
        /// two row heights.
        /// </summary>
        double _topRowHeight = 0;
        double _bottomRowHeight = 0;
        double _totalHeight = 0;
        /// <summary>
        /// The last covered height applied to the overlays, compared on each redraw so unchanged
        /// values are skipped.
        /// </summary>
        double _refBarHeight = 0;
        double _currentPortion = 0;
        double _peakLevelDb = _initDisplayDbValue;
        /// <summary>
        /// The eased level drawn by the bar and exposed through DbLevel; both it and the marker
        /// level start at -43 dB.
        /// </summary>
        double _actualDBLevel = _initDisplayDbValue;
        long _refTimestamp = 0;
        /// <summary>
        /// Mirrors PeakHoldVisibility through OnPeakHoldVisibilityChanged and starts true to match
        /// that property's Visible default.
        /// </summary>
        bool _peakHoldVisible = true;

        Thickness _peakMargin = new Thickness(2,0,2,0);

        #endregion


    }
}
