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
    /// Interaction logic for CompressorMeterBar.xaml.
    /// </summary>
    internal class CompressorMeterBar : UserControl, System.Windows.Markup.IComponentConnector
    {
        private static DispatcherTimer s_refreshTimer = null;

        public static readonly DependencyProperty BarNoProperty = 
            DependencyProperty.Register(
            "BarNo", 
            typeof(int), 
            typeof(CompressorMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
           "SingleMeterBars", 
           typeof(List<SingleMeterBarInfo>), 
           typeof(CompressorMeterBar),
            new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        public static readonly DependencyProperty LargeScaleProperty = 
            DependencyProperty.Register(
            "LargeScale", 
            typeof(bool), 
            typeof(CompressorMeterBar),
            new UIPropertyMetadata(false, OnLargeScaleChanged));
        private const double INIT_DISPLAY_DB_VAL = 00;
        private List<int> meterNumbers;
        // Cached values
        private int barNo;
        private double currentGainReductionDb;
        private double displayedPixels;
        private long lastUpdateTimestamp;
        private bool largeScale = false;
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();

        // Modified internal state
        private MeterDisplayType displayType = MeterDisplayType.CompressorGainReduction;
        private double barHeight;

        // XAML Controls
        internal CompressorMeterBar meterBarControl;
        internal Border outerBorder;
        internal Grid meterGrid;
        internal Image meterImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle meterMask;
        internal Border innerBorder;
        private bool contentLoaded;

        public CompressorMeterBar()
        {
            this.meterNumbers = new List<int>();
            this.InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = 
                    TimeSpan.FromMilliseconds(RegistryConverter.versionCount);
                s_refreshTimer.IsEnabled = true;
            }
        }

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
            var meterBar = (CompressorMeterBar)source;

            meterBar.barNo = meterBar.BarNo;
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
            var meterBar = (CompressorMeterBar)source;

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

            meterBar.lastUpdateTimestamp = 0;

            if (meterBar.MeterInfo != null)
            {
                meterBar.meterNumbers.Clear();

                foreach (var entry in meterBar.MeterInfo.MeterEntries)
                {
                    meterBar.meterNumbers.Add(entry.MeterNum);
                }
            }

            meterBar.currentGainReductionDb = 0.0;

            meterBar.SelectIcon();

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

        private static void OnLargeScaleChanged(
            DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var meterBar = (CompressorMeterBar)source;

            meterBar.largeScale = meterBar.LargeScale;
            meterBar.displayType = meterBar.largeScale
                ? MeterDisplayType.CompressorGainReductionLargeScale
                : MeterDisplayType.CompressorGainReduction;
            meterBar.SelectIcon();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the large scale
        /// gain reduction meter scale or the regular scale.
        /// </summary>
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

        /// <summary>
        /// Handles the SizeChanged event. Adjusts the size of the
        /// meter bar displayed.
        /// </summary>
        /// <param name="sizeInfo"> The size change info. </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            this.barHeight = this.meterGrid.ActualHeight;

            this.SelectIcon();
        }

        private void s_refreshTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("CompressorMeterBar.RefreshTimerTick");

                // Get the gain reduction.

                double gainReductionDb = 0.0;

                if (this.MeterInfo != null && this.IsVisible)
                {
                    double gainReduction;
                    double entryGainReductionDb;

                    foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                    {
                        gainReduction =
                            MenuTable.UncheckAction(entry.MeterNum, entry.MeterType);

                        if (double.IsNaN(gainReduction) || gainReduction <= 0)
                        {
                            entryGainReductionDb = 0;
                        }
                        else
                        {
                            entryGainReductionDb = 20 * System.Math.Log10(gainReduction);
                        }
                        gainReductionDb = System.Math.Min(gainReductionDb, entryGainReductionDb);
                    }
                }

                this.currentGainReductionDb = gainReductionDb;

                this.SelectIcon();
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// Figures out which icon to display based on the current values.
        /// </summary>
        private void SelectIcon()
        {

            var pixelsToHide = MenuConverter.ToggleDevice(this.currentGainReductionDb, this.displayType) * this.barHeight;
            // Constrain the number of pixels to display to between the
            // height of an icon and 0
            pixelsToHide = System.Math.Min(pixelsToHide, this.barHeight - 1);
            pixelsToHide = System.Math.Max(pixelsToHide, 0);

            // Now find the nearest integral number of pixels
            var floorvalue = System.Math.Ceiling(this.barHeight - pixelsToHide);
            var changed = false;

            if ( floorvalue != this.displayedPixels)
            {
                this.displayedPixels = floorvalue;
                changed = true;
            }

            if (changed || (Stopwatch.GetTimestamp() - this.lastUpdateTimestamp) > (Stopwatch.Frequency * .2))
            {
                lastUpdateTimestamp = Stopwatch.GetTimestamp();

                this.meterMask.Value = this.displayedPixels;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                // Cause the icon to redraw
                this.currentGainReductionDb = 0.0;
                this.SelectIcon();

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
                // Cause the icon to redraw
                this.currentGainReductionDb = 0.0;
                this.SelectIcon();

                if(s_refreshTimer != null)
                s_refreshTimer.Tick += new System.EventHandler(this.s_refreshTimer_Tick);
            }
            else
            {
               if(s_refreshTimer != null)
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
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/compressormete" +
                    "rbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\HelperUserControls\CompressorMeterBar.xaml"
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
            this.meterBarControl = ((CompressorMeterBar)(target));
            
            #line 168 "..\..\..\HelperUserControls\CompressorMeterBar.xaml"
            this.meterBarControl.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);
            
            #line default
            #line hidden
            
            #line 169 "..\..\..\HelperUserControls\CompressorMeterBar.xaml"
            this.meterBarControl.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);
            
            #line default
            #line hidden
            
            #line 170 "..\..\..\HelperUserControls\CompressorMeterBar.xaml"
            this.meterBarControl.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.outerBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 3:
            this.meterGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.meterImage = ((System.Windows.Controls.Image)(target));
            return;
            case 5:
            this.meterMask = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 6:
            this.innerBorder = ((System.Windows.Controls.Border)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
