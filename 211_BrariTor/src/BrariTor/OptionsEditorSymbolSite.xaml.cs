namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Ranges;

    internal class OptionsEditorSymbolSite : UserControl, IComponentConnector
    {
        #region Dependency Properties
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(
                "BarNo",
                typeof(int),
                typeof(OptionsEditorSymbolSite),
                new UIPropertyMetadata(
                    -1,
                    OnBarNoPropertyChanged)
            );

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                "SingleMeterBars",
                typeof(List<SingleMeterBarInfo>),
                typeof(OptionsEditorSymbolSite),
                new PropertyMetadata(
                    null,
                    OnSingleMeterBarsPropertyChanged)
            );

        private readonly List<SingleMeterBarInfo> _meterDataList = new List<SingleMeterBarInfo>();

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register(
                "Overload0dB",
                typeof(bool),
                typeof(OptionsEditorSymbolSite),
                new UIPropertyMetadata(false)
            );

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register(
                "Overload6dB",
                typeof(bool),
                typeof(OptionsEditorSymbolSite),
                new UIPropertyMetadata(false)
            );

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
                "PeakHoldVisibility",
                typeof(Visibility),
                typeof(OptionsEditorSymbolSite),
                new UIPropertyMetadata(
                    Visibility.Visible,
                    OnPeakHoldVisibilityChanged)
            );
        #endregion // Dependency Properties

        #region Constructors
        public OptionsEditorSymbolSite()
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
        #endregion

        #region methods
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                return _meterNo >= 0 && _meterNo < _meterDataList.Count
                    ? _meterDataList[_meterNo]
                    : null;
            }
        }

        private int _meterNo;
        private const MeterDisplayType DisplayType = MeterDisplayType.MkII;
        private readonly double _lowerLimit = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double _upperLimit = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));
        private const double InitDisplayDbVal = -43.0;
        private double _maxPeak = InitDisplayDbVal;
        private bool _overload0dBHoldActive = false;
        private bool _overload6dBHoldActive = false;
        private bool _isValidPeakHold = true;
        private Thickness _lastMargin = new Thickness(2, 0, 2, 0);
        private double _rawNowBarHeight = 0;
        private double _nowBarHeightRoundedTo1Pixel = 0;
        private double _controlHeight = 0;
        private double _peakDisplayHeight = 0;
        private double _maxDisplayHeight = 0;
        private static DispatcherTimer s_refreshTimer;
        private long _prevMeterDbUpdateDateTime;
        private long _ovDateTimeLastOverShow;


        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var child = (OptionsEditorSymbolSite)source;
            child._meterNo = child.BarNo;
        }

        public int BarNo
        {
            get { return (int)GetValue(BarNoProperty); }
            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (OptionsEditorSymbolSite)source;
            meterBar._meterDataList.Clear();

            if (meterBar.SingleMeterBars == null)
            {
                meterBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                meterBar._meterDataList.AddRange(meterBar.SingleMeterBars.ToArray());

                if (meterBar._meterNo < 0 || meterBar._meterNo >= meterBar._meterDataList.Count)
                {
                    meterBar.Visibility = Visibility.Collapsed;
                }
                else
                {
                    meterBar._ovDateTimeLastOverShow = 0;
                    meterBar._dbLevel = InitDisplayDbVal;
                    meterBar.UpdateDisplay();
                    meterBar.Visibility = Visibility.Visible;
                }
            }
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public bool Overload0dB
        {
            get { return (bool)GetValue(Overload0dBProperty); }
        }

        public bool Overload6dB
        {
            get { return (bool)GetValue(Overload6dBProperty); }
        }

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (OptionsEditorSymbolSite)source;
            meterBar._isValidPeakHold = meterBar.PeakHoldVisibility == Visibility.Visible;

        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        private double _dbLevel = InitDisplayDbVal;

        public double DbLevel
        {
            get
            {
                return _dbLevel;
            }
            set
            {
                _dbLevel = value;
            }
        }
        #endregion

        #region Event callbacks
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _controlHeight = barBackgroundGrid.ActualHeight;
            _peakDisplayHeight = displayPeakhold.ActualHeight;
            _maxDisplayHeight = _controlHeight + _peakDisplayHeight;
            UpdateDisplay();
        }


        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double maxRawInput = InitDisplayDbVal;
            double maxPeakLine = InitDisplayDbVal;

            if (MeterInfo != null && IsVisible)
            {
                _overload0dBHoldActive = false;

                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double[] rawanpeakVal = MeterSlots.GetRawAndPeakMeterValue(meterEntry);
                    double rawDbVal = double.IsNaN(rawanpeakVal[0]) || (rawanpeakVal[0] <= 0)
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(rawanpeakVal[0], _lowerLimit, _upperLimit));
                    double peakDbVal = double.IsNaN(rawanpeakVal[1]) || (rawanpeakVal[1] <= 0)
                        ? InitDisplayDbVal
                        : 20.0 * Math.Log10(rawanpeakVal[1]);

                    maxRawInput = Math.Max(maxRawInput, rawDbVal);
                    maxPeakLine = Math.Max(maxPeakLine, peakDbVal);

                    if (!_overload0dBHoldActive)
                    {
                        _overload0dBHoldActive = MeterSlots.GetMeterOverload(meterEntry);
                    }
                }
            }
            long currentDateTime = Stopwatch.GetTimestamp();

            double databetweenMeterDbUpdateBaseTime =
                (currentDateTime - _prevMeterDbUpdateDateTime) / (double)Stopwatch.Frequency;
            _prevMeterDbUpdateDateTime = currentDateTime;

            bool wantHigher = maxRawInput >= _dbLevel;

            double deltaDb = MeterTableScale.GetScaledDeltaDb(
                wantHigher: wantHigher,
                currentDb: _dbLevel,
                displayType: DisplayType,
                deltaDb: null,
                lastDeltaDb: null);
            deltaDb *= databetweenMeterDbUpdateBaseTime;
            if (wantHigher)
            {
                deltaDb = Math.Min(deltaDb, maxRawInput - _dbLevel);
            }
            else
            {
                deltaDb = Math.Max(deltaDb, maxRawInput - _dbLevel);
            }
            _dbLevel += deltaDb;
            _maxPeak = Math.Max(maxPeakLine, _dbLevel);

            if (maxRawInput >= 6)
            {
                _overload6dBHoldActive = true;
                _ovDateTimeLastOverShow = currentDateTime;
            }
            else if (_overload6dBHoldActive)
            {
                // overload still active, but not 'sticky'
                bool eternal = MeterSettings.Instance.OverloadHoldDuration == 61;

                if (currentDateTime - _ovDateTimeLastOverShow
                    > Stopwatch.Frequency * (eternal ? int.MaxValue : MeterSettings.Instance.OverloadHoldDuration))
                {
                    _overload6dBHoldActive = false;
                }
            }
            UpdateDisplay();
        }

        private void AdjustMeterHeight()
        {
            double relHeight = Math.Max(0, Math.Min(1, MeterTableScale.GetMeterFill(DbLevel, DisplayType)));
            _rawNowBarHeight = relHeight * _maxDisplayHeight;
            if (_rawNowBarHeight > _maxDisplayHeight - 1.0)
            {
                _rawNowBarHeight = _maxDisplayHeight - 1.0;
            }
            if(_rawNowBarHeight < 0)
            {
                _rawNowBarHeight = 0;
            }

            double newMeterHeight = Math.Ceiling(_maxDisplayHeight - _rawNowBarHeight);

            if (newMeterHeight != _nowBarHeightRoundedTo1Pixel)
            {
                _nowBarHeightRoundedTo1Pixel = newMeterHeight;
                if(_nowBarHeightRoundedTo1Pixel > _controlHeight)
                {
                    backgroundBarOpacityrect.Value = _controlHeight;
                    nowBarOpacityrect.Value = _nowBarHeightRoundedTo1Pixel - _controlHeight;
                }
                else
                {
                    backgroundBarOpacityrect.Value = _nowBarHeightRoundedTo1Pixel;
                    nowBarOpacityrect.Value = 0;
                }
            }
        }

        private void UpdatepeakMeter()
        {
            if (_isValidPeakHold)
            {
                double valToSet = MeterTableScale.GetMeterFill(_maxPeak, DisplayType) * _maxDisplayHeight - 1;
                if (valToSet < 0)
                {
                    valToSet = 0f;
                }

                if (valToSet <= _peakDisplayHeight - 1)
                {
                    if (_lastMargin.Bottom != valToSet)
                    {
                        peakholdTopSlashRect.Opacity = 0;
                        peakHoldCurrentBarRect.Opacity = 1;// setthe lower!
                        _lastMargin.Bottom = valToSet;
                        peakHoldCurrentBarRect.Margin = _lastMargin;
                    }
                }
                else if (_lastMargin.Bottom != valToSet - _peakDisplayHeight)
                {
                    peakholdTopSlashRect.Opacity = 1;
                    peakHoldCurrentBarRect.Opacity = 0;
                    _lastMargin.Bottom = valToSet - _peakDisplayHeight;
                    peakholdTopSlashRect.Margin = _lastMargin;
                }
            }
        }
        private void UpdateLamps()
        {
            // OVERLOAD displays
            if (_overload0dBHoldActive)
            {
                // allow visible state to match "required" state
                if (overLoad0dbRect.Visibility != Visibility.Visible)
                {
                    overLoad0dbRect.Visibility = Visibility.Visible;
                    over0dbBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overLoad0dbRect.Visibility != Visibility.Hidden)
            {
                // force hide of 'not required' overload display
                overLoad0dbRect.Visibility = Visibility.Hidden;
                over0dbBorder.Visibility = Visibility.Hidden;
            }

            SetValue(Overload0dBProperty, _overload0dBHoldActive);

            // set visibility of 'optional' overload display
            if (_overload6dBHoldActive)
            {
                // allow visibility of 'optional' indicator to match required state
                if (overLoad6dbRect.Visibility != Visibility.Visible)
                {
                    overLoad6dbRect.Visibility = Visibility.Visible;
                    over6dbBorder.Visibility = Visibility.Visible;
                }
            }
            else if (overLoad6dbRect.Visibility != Visibility.Hidden)
            {
                // force hide of 'not required' overload display
                overLoad6dbRect.Visibility = Visibility.Hidden;
                over6dbBorder.Visibility = Visibility.Hidden;
            }

            SetValue(Overload6dBProperty, _overload6dBHoldActive);
            
            

        }
        private void UpdateDisplay()
        {
            AdjustMeterHeight();

            UpdatepeakMeter();
            
            UpdateLamps();
        }
        #endregion
        private bool loadedVal = false;

        internal OptionsEditorSymbolSite signalMeter;
        internal Grid innerGrid;
        internal System.Windows.Shapes.Rectangle overLoad6dbRect;
        internal Border over6dbBorder;
        internal Border peakIdle;
        internal Grid barBackgroundGrid;
        internal Image meterBackgroundImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle backgroundBarOpacityrect;
        internal System.Windows.Shapes.Rectangle peakholdTopSlashRect;
        internal Border clipperBorder;
        internal System.Windows.Shapes.Rectangle overLoad0dbRect;
        internal Border over0dbBorder;
        internal Border fillerBorder;
        internal Grid displayPeakhold;
        internal Image meterPeakholdBackgroundImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle nowBarOpacityrect;
        internal System.Windows.Shapes.Rectangle peakHoldCurrentBarRect;
        internal Border peakHoldValueRect;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (loadedVal)
            {
                return;
            }
            loadedVal = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overloadablesignalmeterbar.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                _dbLevel = InitDisplayDbVal;
                _maxPeak = InitDisplayDbVal;
                UpdateDisplay();
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                s_refreshTimer_Tick(sender, null); //refresh once

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.signalMeter = ((BrariTor.OptionsEditorSymbolSite)(target));
                    this.signalMeter.Loaded += new System.Windows.RoutedEventHandler(OnLoad);
                    this.signalMeter.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);
                    this.signalMeter.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);
                    return;
                case 2:
                    this.innerGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.overLoad6dbRect = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 4:
                    this.over6dbBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 5:
                    this.peakIdle = ((System.Windows.Controls.Border)(target));
                    return;
                case 6:
                    this.barBackgroundGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 7:
                    this.meterBackgroundImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 8:
                    this.backgroundBarOpacityrect = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
                    return;
                case 9:
                    this.peakholdTopSlashRect = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 10:
                    this.clipperBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 11:
                    this.overLoad0dbRect = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 12:
                    this.over0dbBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 13:
                    this.fillerBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 14:
                    this.displayPeakhold = ((System.Windows.Controls.Grid)(target));
                    return;
                case 15:
                    this.meterPeakholdBackgroundImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 16:
                    this.nowBarOpacityrect = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
                    return;
                case 17:
                    this.peakHoldCurrentBarRect = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 18:
                    this.peakHoldValueRect = ((System.Windows.Controls.Border)(target));
                    return;
            }
            this.loadedVal = true;
        }
    }
}
