namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;


    using static PRIRORA.DisplayUtils.MeterFormatConverter;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using Utils;

    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal class OverloadableSignalMeterBar : UserControl, System.Windows.Markup.IComponentConnector
    {
        private const MeterDisplayType DisplayType = MeterDisplayType.Peak;
        private const double InitDisplayDbVal = -43f;
        private readonly List<int> meterNumbers;
        // Cached values
        private int barNo;

        private double displayFraction;
        private double pixelsToHide;
        private double displayedPixels;
        private bool overload0dB = false;
        private bool overload6dB = false;
        private static DispatcherTimer s_refreshTimer;
        private long lastTickTimestamp;
        private long overload6dBTimestamp;
        private double totalHeight;
        private double lowerSectionHeight;
        private double upperSectionHeight;
        internal OverloadableSignalMeterBar meterBarControl;
        internal Grid layoutRoot;
        internal System.Windows.Shapes.Rectangle overload6dBRectangle;
        internal Border overload6dBBorder;
        internal Border upperBorder;
        internal Grid upperGrid;
        internal Image upperImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle upperMask;
        internal System.Windows.Shapes.Rectangle upperPeakHold;
        internal Border upperFrame;
        internal System.Windows.Shapes.Rectangle overload0dBRectangle;
        internal Border overload0dBBorder;
        internal Border lowerBorder;
        internal Grid lowerGrid;
        internal Image lowerImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle lowerMask;
        internal System.Windows.Shapes.Rectangle lowerPeakHold;
        internal Border lowerFrame;
        private bool contentLoaded;

        public OverloadableSignalMeterBar()
        {
            this.meterNumbers = new List<int>();
            this.InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval =
                        TimeSpan.FromMilliseconds(RegistryConverter.versionCount),
                    IsEnabled = true
                };
            }
        }

        // Modified internal state
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        private readonly double rmsScaleFrom = System.Math.Pow(10, .05 * MenuConverter.SaveDialog(DisplayType));
        private readonly double rmsScaleTo = System.Math.Pow(10, .05 * MenuConverter.GenerateSelection(DisplayType));
        private double rmsDisplayDb = InitDisplayDbVal;
        private double peakHoldDb = InitDisplayDbVal;
        private bool peakHoldVisible = true;
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                "SingleMeterBars",
                typeof(List<SingleMeterBarInfo>),
                typeof(OverloadableSignalMeterBar),
                new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register(
                "Overload0dB",
                typeof(bool),
                typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register(
                "Overload6dB",
                typeof(bool),
                typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
                "PeakHoldVisibility",
                typeof(Visibility),
                typeof(OverloadableSignalMeterBar),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>
        /// Gets the meter information to display.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barNo < 0
                    || this.barNo >= this.meterBars.Count)
                {
                    return null;
                }

                return this.meterBars[this.barNo];
            }
        }

        private static void OnBarNoPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (OverloadableSignalMeterBar)source;

            meterBar.barNo = meterBar.BarNo;
            if (meterBar.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        /// <summary>
        /// Gets or sets the bar number.
        /// </summary>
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

        private static void OnSingleMeterBarsPropertyChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (OverloadableSignalMeterBar)source;

            meterBar.meterBars.Clear();
            
            if (meterBar.SingleMeterBars == null)
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }

            meterBar.meterBars.AddRange(meterBar.SingleMeterBars.ToArray());

            if (meterBar.barNo < 0 
                || meterBar.barNo >= meterBar.meterBars.Count)
            {
                meterBar.Visibility = Visibility.Collapsed;
                return;
            }

            meterBar.overload6dBTimestamp = 0;

            if (meterBar.MeterInfo != null)
            {
                meterBar.meterNumbers.Clear();

                foreach (var entry in meterBar.MeterInfo.MeterEntries)
                {
                    meterBar.meterNumbers.Add(entry.MeterNum);
                }
            }

            // Need to reset these so that we can blindly increment/decrement
            meterBar.rmsDisplayDb = InitDisplayDbVal;
            meterBar.ToggleMethod();
            meterBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets the single meter bars to display in this bar.
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>)this.GetValue(
                    SingleMeterBarsProperty);
            }

            set
            {
                this.SetValue(SingleMeterBarsProperty, value);
            }
        }

        /// <summary>
        /// True if the audio signal is above 0dB, false if below.
        /// </summary>
        public bool Overload0dB
        {
            get
            {
                return (bool)this.GetValue(Overload0dBProperty);
            }
        }

        /// <summary>
        /// True if the audio signal has recently reached 6dB.
        /// </summary>
        public bool Overload6dB
        {
            get
            {
                return (bool)this.GetValue(Overload6dBProperty);
            }
        }

        private static void OnPeakHoldVisibilityChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (OverloadableSignalMeterBar)source;

            meterBar.peakHoldVisible =
                meterBar.PeakHoldVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets whether the peak hold indicator is visible.
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get
            {
                return (Visibility)this.GetValue(PeakHoldVisibilityProperty);
            }

            set
            {
                this.SetValue(PeakHoldVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the peak value in DB.
        /// </summary>
        public double DbLevel
        {
            get
            {
                return this.rmsDisplayDb;
            }

            set
            {
                this.rmsDisplayDb = value;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event. Adjusts the size of the
        /// meter bar and the peak hold line to be displayed.
        /// </summary>
        /// <param name="sizeInfo"> The size change info. </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            this.lowerSectionHeight = this.lowerGrid.ActualHeight;
            this.upperSectionHeight = this.upperGrid.ActualHeight;
            this.totalHeight = this.lowerSectionHeight + this.upperSectionHeight;
            
            this.ToggleMethod();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("OverloadableSignalMeterBar.RefreshTimerTick");

                // Get the RMS and peak values.

                double rmsLevelDb = InitDisplayDbVal;
                double peakLevelDb = InitDisplayDbVal;

                if (this.MeterInfo != null && this.IsVisible)
                {
                    this.overload0dB = false;

                    foreach (var entry in this.MeterInfo.MeterEntries)
                    {
                        var values =
                            MenuTable.ExitXmlFile(entry.MeterNum, entry.MeterType);

                        double rmsLevel;
                        double peakLevel;

                        if (double.IsNaN(values[0]) || values[0] <= 0)
                        {
                            rmsLevel = InitDisplayDbVal;
                        }
                        else
                        {
                            rmsLevel = 20 * System.Math.Log10(
                                NodeCollectionAspectToken.DeployCommand(values[0], this.rmsScaleFrom, this.rmsScaleTo));
                        }

                        if (double.IsNaN(values[1]) || values[1] <= 0)
                        {
                            peakLevel = InitDisplayDbVal;
                        }
                        else
                        {
                            peakLevel = 20 * System.Math.Log10(values[1]);
                        }

                        rmsLevelDb = System.Math.Max(rmsLevelDb, rmsLevel);
                        peakLevelDb = System.Math.Max(peakLevelDb, peakLevel);

                        if (!overload0dB)
                        {
                            overload0dB =
                                MenuTable.SearchComponent(
                                    entry.MeterNum, entry.MeterType);
                        }
                    }
                }

                var now = Stopwatch.GetTimestamp();

                var secondsChange =
                    (now - this.lastTickTimestamp)
                    / (double)Stopwatch.Frequency;

                this.lastTickTimestamp = now;

                var rmsIncreasing = (rmsLevelDb >= this.rmsDisplayDb);
                // Smooth out the change in dB
                var dBChange = MenuConverter.ShowDatabase(
                    rmsIncreasing,
                    this.rmsDisplayDb, MeterDisplayType.Peak);
                
                dBChange *= secondsChange;

                if (rmsIncreasing)
                {
                    dBChange = System.Math.Min(
                        dBChange, rmsLevelDb - this.rmsDisplayDb);
                }
                else
                {
                    dBChange = System.Math.Max(
                    dBChange, rmsLevelDb - this.rmsDisplayDb);
                }

                this.rmsDisplayDb += dBChange;
                this.peakHoldDb = System.Math.Max(peakLevelDb, this.rmsDisplayDb);
                            
                if (rmsLevelDb >= 6)
                {
                    this.overload6dB = true;
                    this.overload6dBTimestamp = now;
                }
                else if (this.overload6dB == true)
                {
                    bool isInfinite = Singleton<RegistryConverter>.Instance.DetachActivator == 61;
                    if ((now - this.overload6dBTimestamp)
                        > Stopwatch.Frequency * (isInfinite ? int.MaxValue : Singleton<RegistryConverter>.Instance.DetachActivator))
                    {
                        this.overload6dB = false;
                    }
                }
               
                ToggleMethod();
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        private void PrintWindow()
        {
            this.displayFraction = MenuConverter.ToggleDevice(this.rmsDisplayDb, DisplayType);

            this.pixelsToHide = this.displayFraction * this.totalHeight;
            if (this.pixelsToHide > this.totalHeight - 1)
            {
                this.pixelsToHide = this.totalHeight - 1;
            }
            
            if (this.pixelsToHide < 0)
            {
                this.pixelsToHide = 0;
            }
            
            var opacitySecond = System.Math.Ceiling(this.totalHeight - this.pixelsToHide);

            // Update the display
            if (opacitySecond != this.displayedPixels)
            {
                this.displayedPixels = opacitySecond;

                if (this.displayedPixels > this.upperSectionHeight)
                {
                    this.upperMask.Value = this.upperSectionHeight;
                    this.lowerMask.Value = this.displayedPixels - this.upperSectionHeight;
                }
                else
                {
                    this.upperMask.Value = this.displayedPixels;
                    this.lowerMask.Value = 0;
                }
            }
        }

        private void CloneMenu()
        {
            if (this.peakHoldVisible)
            {
                var peakHoldPosition =
                    MenuConverter.ToggleDevice(
                    this.peakHoldDb, DisplayType) * this.totalHeight - 1;

                if (peakHoldPosition < 0)
                {
                    peakHoldPosition = 0;
                }

                if (peakHoldPosition <= this.lowerSectionHeight - 1)
                {
                    if (this.peakHoldMargin.Bottom != peakHoldPosition)
                    {
                        this.upperPeakHold.Opacity = 0;
                        this.lowerPeakHold.Opacity = 1;

                        this.peakHoldMargin.Bottom = peakHoldPosition;
                        this.lowerPeakHold.Margin = this.peakHoldMargin;
                    }
                }
                else
                {
                    if (this.peakHoldMargin.Bottom != peakHoldPosition - this.lowerSectionHeight)
                    {
                        this.upperPeakHold.Opacity = 1;
                        this.lowerPeakHold.Opacity = 0;
                        this.peakHoldMargin.Bottom = peakHoldPosition - this.lowerSectionHeight;
                        this.upperPeakHold.Margin = this.peakHoldMargin;
                    }
                }
            }
        }

        private void SaveContext()
        {
            if (this.overload0dB)
            {
                if (this.overload0dBRectangle.Visibility != Visibility.Visible)
                {
                    this.overload0dBRectangle.Visibility = Visibility.Visible;
                    this.overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload0dBRectangle.Visibility != Visibility.Hidden)
                {
                    this.overload0dBRectangle.Visibility = Visibility.Hidden;
                    this.overload0dBBorder.Visibility = Visibility.Hidden;
                }

            }
            this.SetValue(Overload0dBProperty, this.overload0dB);

            if (this.overload6dB)
            {
                if (this.overload6dBRectangle.Visibility != Visibility.Visible)
                {
                    this.overload6dBRectangle.Visibility = Visibility.Visible;
                    this.overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.overload6dBRectangle.Visibility != Visibility.Hidden)
                {
                    this.overload6dBRectangle.Visibility = Visibility.Hidden;
                    this.overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }
            this.SetValue(Overload6dBProperty, this.overload6dB);
        }

        private void ToggleMethod()
        {
            this.PrintWindow();
            this.CloneMenu();
            this.SaveContext();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                this.rmsDisplayDb = InitDisplayDbVal;
                this.peakHoldDb = InitDisplayDbVal;

                this.ToggleMethod();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick +=
                        new System.EventHandler(this.s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -=
                    new System.EventHandler(this.s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.s_refreshTimer_Tick(sender, null);

                if (s_refreshTimer != null)
                    s_refreshTimer.Tick += new System.EventHandler(this.s_refreshTimer_Tick);
            }
            else
            {
                if (s_refreshTimer != null)
                    s_refreshTimer.Tick -= new System.EventHandler(this.s_refreshTimer_Tick);
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overloadablesigna" +
                    "lmeterbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.meterBarControl = ((OverloadableSignalMeterBar)(target));
            
            #line 221 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBarControl.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);
            
            #line default
            #line hidden
            
            #line 222 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBarControl.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);
            
            #line default
            #line hidden
            
            #line 223 "..\..\..\HelperUserControls\OverloadableSignalMeterBar.xaml"
            this.meterBarControl.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.layoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.overload6dBRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 4:
            this.overload6dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 5:
            this.upperBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.upperGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 7:
            this.upperImage = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.upperMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 9:
            this.upperPeakHold = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 10:
            this.upperFrame = ((System.Windows.Controls.Border)(target));
            return;
            case 11:
            this.overload0dBRectangle = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 12:
            this.overload0dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 13:
            this.lowerBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.lowerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.lowerImage = ((System.Windows.Controls.Image)(target));
            return;
            case 16:
            this.lowerMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 17:
            this.lowerPeakHold = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 18:
            this.lowerFrame = ((System.Windows.Controls.Border)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
