namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using PRIRORA.DisplayUtils;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Ranges;
    
    
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal class OverloadableSignalMeterBar : UserControl, System.Windows.Markup.IComponentConnector
    {
        private readonly List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        private int barIndex;

        private const MeterDisplayType DisplayType = MeterDisplayType.OverEasy48;

        private const double InitDisplayDbVal = -43;

        private readonly double minScaleLinear = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
        private readonly double maxScaleLinear = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));
        private double meterFill;
        private double lastDb = InitDisplayDbVal;
        private double peakHoldDb = InitDisplayDbVal;

        private double barOffset;
        private double totalHeight;
        private double lowerGridHeight;
        private double upperGridHeight;
        private double coverHeight;

        /// <summary>
        /// True if meters are overloaded at 0dBFS.
        /// </summary>
        private bool isOverload0dB;

        /// <summary>
        /// True if meters are overloaded at more than -6dBFS.
        /// </summary>
        private bool isOverload6dB;

        /// <summary>
        /// True if peak hold indicators are displayed
        /// </summary>
        private bool showPeakHold = true;
        private bool contentLoaded;

        private static DispatcherTimer s_refreshTimer;

        private long lastTimestamp;
        private long over6dBTimestamp;

        /// <summary>
        /// The margins to move the green bar. Initial margins leave a 2 px gap at top and bottom.
        /// </summary>
        private Thickness peakMargin = new Thickness(2, 0, 2, 0);

        internal OverloadableSignalMeterBar userControl;
        internal System.Windows.Controls.Grid mainGrid;
        internal System.Windows.Shapes.Rectangle over6dBLed;
        internal System.Windows.Controls.Border over6dBBorder;
        internal System.Windows.Controls.Border over6dBFrame;
        internal System.Windows.Controls.Grid upperGrid;
        internal System.Windows.Controls.Image upperImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle upperCover;
        internal System.Windows.Shapes.Rectangle upperPeakIndicator;
        internal System.Windows.Controls.Border upperFrame;
        internal System.Windows.Shapes.Rectangle over0dBLed;
        internal System.Windows.Controls.Border over0dBBorder;
        internal System.Windows.Controls.Border over0dBFrame;
        internal System.Windows.Controls.Grid lowerGrid;
        internal System.Windows.Controls.Image lowerImage;
        internal PRIRORA.WpfCustomControls.OpacityRectangle lowerCover;
        internal System.Windows.Shapes.Rectangle lowerPeakIndicator;
        internal System.Windows.Controls.Border lowerFrame;

        /// <summary>
        ///     Initializes a new instance of the <see cref="OverloadableSignalMeterBar" /> class.
        /// </summary>
        public OverloadableSignalMeterBar()
        {
            this.InitializeComponent();
            // static initialization
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
                    IsEnabled = true
                };
            }
        }

        // GREEN METER (BAR)

        /// <summary>
        /// Identifies the BarNo dependency property.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register(
            "BarNo",
            typeof(int),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverloadableSignalMeterBar)source;
            me.barIndex = me.BarNo;
            if (me.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        /// <summary>
        /// Gets or sets the zero-based index of a meter bar to retrieve data from.
        /// </summary>
        /// <value>The bar no.</value>
        public int BarNo
        {
            get { return (int)this.GetValue(BarNoProperty); }
            set { this.SetValue(BarNoProperty, value); }
        }

        /// <summary>
        /// Identifies the SingleMeterBars dependency property.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
            typeof(OverloadableSignalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverloadableSignalMeterBar)source;
            me.meterBars.Clear();

            if (me.SingleMeterBars == null)
            {
                me.Visibility = Visibility.Hidden;
                return;
            }

            me.meterBars.AddRange(me.SingleMeterBars.ToArray());

            if (me.barIndex < 0 || me.barIndex >= me.meterBars.Count)
            {
                me.Visibility = Visibility.Hidden;
                return;
            }

            // reset the display
            me.over6dBTimestamp = 0;
            me.lastDb = InitDisplayDbVal;
            me.UpdateDisplay();

            me.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     Gets the updated meter level (from calling MeterUpdate())
        /// </summary>
        /// <value>The meter data.</value>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barIndex >= 0 && this.barIndex < this.meterBars.Count)
                {
                    return this.meterBars[this.barIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the single meter bars.
        /// </summary>
        /// <value>The single meter bars.</value>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty); }
            set { this.SetValue(SingleMeterBarsProperty, value); }
        }

        /// <summary>
        /// Identifies the Overload0dB dependency property.
        /// </summary>
        public static readonly DependencyProperty Overload0dBProperty = DependencyProperty.Register(
            "Overload0dB",
            typeof(bool),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Gets a value indicating whether the meter is overloaded at 0dB.
        /// </summary>
        /// <value><c>true</c> if overload0dB; otherwise, <c>false</c>.</value>
        public bool Overload0dB
        {
            get { return (bool)this.GetValue(Overload0dBProperty); }
        }

        /// <summary>
        /// Identifies the Overload6dB dependency property.
        /// </summary>
        public static readonly DependencyProperty Overload6dBProperty = DependencyProperty.Register(
            "Overload6dB",
            typeof(bool),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Gets a value indicating whether the meter is overloaded at 6dB.
        /// </summary>
        /// <value><c>true</c> if overload6dB; otherwise, <c>false</c>.</value>
        public bool Overload6dB
        {
            get { return (bool)this.GetValue(Overload6dBProperty); }
        }

        // RED METER (PEAK HOLD INDICATOR)

        /// <summary>
        /// Identifies the PeakHoldVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(
            "PeakHoldVisibility",
            typeof(Visibility),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverloadableSignalMeterBar)source;
            me.showPeakHold = me.PeakHoldVisibility == Visibility.Visible;
        }

        /// <summary>
        /// Sets the visibility of the peak hold meter bar.
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)this.GetValue(PeakHoldVisibilityProperty); }
            set { this.SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// Returns the green meter bar level as dB.
        /// </summary>
        public double DbLevel
        {
            get
            {
                return this.lastDb;
            }

            set
            {
                this.lastDb = value;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.lowerGridHeight = this.lowerGrid.ActualHeight;
            this.upperGridHeight = this.upperGrid.ActualHeight;
            this.totalHeight = this.lowerGridHeight + this.upperGridHeight;
            this.UpdateDisplay();
        }

        /// <summary>
        ///     Handles the Tick event of the refreshTimer control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // find the maximum raw value among all meters.
            var maxRawMeterDb = InitDisplayDbVal;
            var maxPeakMeterDb = InitDisplayDbVal;

            // if the user control is hidden, don't bother retrieving level values
            if (this.MeterInfo != null && this.IsVisible)
            {
                // overload is true if any meter in the bar is overloaded
                this.isOverload0dB = false;
                foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                {
                    Debug.Assert(entry.KeyInfo != null, "entry.KeyInfo != null");
                    var value = MeterSlots.GetRawAndPeakMeterValue(entry);

                    double rawMeterDb;
                    if (double.IsNaN(value[0]) || value[0] <= 0.0)
                    {
                        rawMeterDb = InitDisplayDbVal;
                    }
                    else
                    {
                        // Convert to Db and Adjust so that all meters agree on scale
                        rawMeterDb = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(value[0], this.minScaleLinear, this.maxScaleLinear));
                    }

                    double peakMeterDb;
                    if (double.IsNaN(value[1]) || value[1] <= 0.0)
                    {
                        peakMeterDb = InitDisplayDbVal;
                    }
                    else
                    {
                        peakMeterDb = 20.0 * Math.Log10(value[1]);
                    }

                    maxRawMeterDb = Math.Max(maxRawMeterDb, rawMeterDb);
                    maxPeakMeterDb = Math.Max(maxPeakMeterDb, peakMeterDb);

                    if (!this.isOverload0dB)
                    {
                        this.isOverload0dB = MeterSlots.GetMeterOverload(entry);
                    }
                }
            }

            var days = Stopwatch.GetTimestamp();
            var seconds = (double)(days - this.lastTimestamp) / Stopwatch.Frequency;
            this.lastTimestamp = days;
            var goUp = maxRawMeterDb >= this.lastDb;
            var deltaDb = MeterTableScale.GetScaledDeltaDb(goUp, this.lastDb, DisplayType);

            deltaDb *= seconds;

            if (goUp)
            {
                deltaDb = Math.Min(deltaDb, maxRawMeterDb - this.lastDb);
            }
            else
            {
                deltaDb = Math.Max(deltaDb, maxRawMeterDb - this.lastDb);
            }

            this.lastDb += deltaDb;

            this.peakHoldDb = Math.Max(maxPeakMeterDb, this.lastDb);

            if (maxRawMeterDb >= 6.0)
            {
                // if maxRawMeterDb exceeds 6dB above 0dB then update time to see if meter
                // should remain overloaded.
                this.isOverload6dB = true;
                this.over6dBTimestamp = days;
            }
            else if(this.isOverload6dB)
            {
                // It is special case for OverloadHoldDuration==61, which means meter will be lit for ever.
                bool longOverload = MeterSettings.Instance.OverloadHoldDuration == 61d;
                // update over6Dbtimer if it is LED-overload-indicator is currently lit
                if (days - this.over6dBTimestamp > Stopwatch.Frequency * (longOverload ? int.MaxValue : MeterSettings.Instance.OverloadHoldDuration))
                {
                    this.isOverload6dB = false;
                }
            }

            this.UpdateDisplay();
        }

        /// <summary>
        /// Adjusts the margins around the rectangle indicating bar height.
        /// Changes the Height of the bar
        /// </summary>
        private void ChangeBarHeight()
        {
            this.meterFill = MeterTableScale.GetMeterFill(this.lastDb, DisplayType);
            this.barOffset = Math.Pow(this.meterFill, 1.0) * this.totalHeight;

            if (this.barOffset > this.totalHeight - 1)
            {
                this.barOffset = this.totalHeight - 1;
            }

            if (this.barOffset < 0)
            {
                this.barOffset = 0.0;
            }

            // Calaculate the height of the bar
            var newCoverHeight = Math.Ceiling(this.totalHeight - this.barOffset);
            if (newCoverHeight == this.coverHeight)
            {
                return;
            }

            this.coverHeight = newCoverHeight;
            if (this.coverHeight > this.upperGridHeight)
            {
                this.upperCover.Value = this.upperGridHeight;
                this.lowerCover.Value = this.coverHeight - this.upperGridHeight;
            }
            else
            {
                this.upperCover.Value = this.coverHeight;
                this.lowerCover.Value = 0;
            }
        }

        /// <summary>
        /// Adjusts the margins around the green peak indicator.
        /// Changes the grid (inner height) AND bottom margin
        /// </summary>
        private void ChangePeakHoldMargin()
        {
            if (!this.showPeakHold)
            {
                return;
            }

            var offset = (MeterTableScale.GetMeterFill(this.peakHoldDb, DisplayType) * this.totalHeight) - 1;
            if (offset < 0)
            {
                offset = 0.0;
            }

            if (offset <= this.lowerGridHeight - 1)
            {
                if (this.peakMargin.Bottom != offset)
                {
                    this.upperPeakIndicator.Opacity = 0;
                    this.lowerPeakIndicator.Opacity = 1;
                    this.peakMargin.Bottom = offset;
                    this.lowerPeakIndicator.Margin = this.peakMargin;
                }
            }
            else
            {
                if (this.peakMargin.Bottom != offset - this.lowerGridHeight)
                {
                    this.upperPeakIndicator.Opacity = 1;
                    this.lowerPeakIndicator.Opacity = 0;
                    this.peakMargin.Bottom = offset - this.lowerGridHeight;
                    this.upperPeakIndicator.Margin = this.peakMargin;
                }
            }
        }

        /// <summary>
        /// Shows or hides the overload indicators.
        /// Changes Overload0dB & Overload6dB
        /// </summary>
        private void ChangeOverloadIndicators()
        {
            if (this.isOverload0dB)
            {
                // for me, if it is visible, you cannot "Show" it
                if (this.over0dBLed.Visibility != Visibility.Visible)
                {
                    this.over0dBLed.Visibility = Visibility.Visible;
                    this.over0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            { // hide it
                if (this.over0dBLed.Visibility != Visibility.Hidden)
                {
                    this.over0dBLed.Visibility = Visibility.Hidden;
                    this.over0dBBorder.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload0dBProperty, this.isOverload0dB);

            // this sets Visibility ON yellower than 6dB
            if (this.isOverload6dB)
            {
                // for me, if it is visible, you cannot "Show" it
                if (this.over6dBLed.Visibility != Visibility.Visible)
                {
                    this.over6dBLed.Visibility = Visibility.Visible;
                    this.over6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (this.over6dBLed.Visibility != Visibility.Hidden)
                {
                    this.over6dBLed.Visibility = Visibility.Hidden;
                    this.over6dBBorder.Visibility = Visibility.Hidden;
                }
            }

            this.SetValue(Overload6dBProperty, this.isOverload6dB);
        }

        /// <summary>
        /// Applies all the modifications to the bars according to the dB values.
        /// </summary>
        private void UpdateDisplay()
        {
            this.ChangeBarHeight();
            this.ChangePeakHoldMargin();
            this.ChangeOverloadIndicators();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }

            // Initialize meter level to -43dB to provide smoother animation if background was previously not updated.
            this.lastDb = InitDisplayDbVal;
            this.peakHoldDb = InitDisplayDbVal;
            this.UpdateDisplay();
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
                }
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overloadablesignalmet" +
                    "erbar.xaml", System.UriKind.Relative);

#line 1 "..\..\helperUserControls\OverloadableSignalMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.userControl = ((OverloadableSignalMeterBar)(target));

#line 4 "..\..\helperUserControls\OverloadableSignalMeterBar.xaml"
            this.userControl.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);

#line default
#line hidden

#line 4 "..\..\helperUserControls\OverloadableSignalMeterBar.xaml"
            this.userControl.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);

#line default
#line hidden

#line 4 "..\..\helperUserControls\OverloadableSignalMeterBar.xaml"
            this.userControl.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);

#line default
#line hidden
            return;
            case 2:
            this.mainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.over6dBLed = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 4:
            this.over6dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 5:
            this.over6dBFrame = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.upperGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 7:
            this.upperImage = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.upperCover = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 9:
            this.upperPeakIndicator = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 10:
            this.upperFrame = ((System.Windows.Controls.Border)(target));
            return;
            case 11:
            this.over0dBLed = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 12:
            this.over0dBBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 13:
            this.over0dBFrame = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.lowerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.lowerImage = ((System.Windows.Controls.Image)(target));
            return;
            case 16:
            this.lowerCover = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 17:
            this.lowerPeakIndicator = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 18:
            this.lowerFrame = ((System.Windows.Controls.Border)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
