namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using PRIRORA.DisplayUtils;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Ranges;

    /// <summary>
    /// Interaction logic for OverviewSignalMeterBar.xaml
    /// </summary>
    internal class OverviewSignalMeterBar : UserControl, System.Windows.Markup.IComponentConnector
    {
        private readonly List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        private int barIndex;
        private MeterDisplayType displayType;
        private double minScaleLinear;
        private double maxScaleLinear;
        private double lastDb = InitDisplayDbVal;
        private const double InitDisplayDbVal = -43.0;
        private double coverHeight;
        private bool isOverloaded;
        private static DispatcherTimer s_refreshTimer;
        private long lastUpdateTimestamp;
        private long lastTickTimestamp;
        private double barHeight;
        private bool contentLoaded;

        internal OverviewSignalMeterBar userControl;
        internal System.Windows.Controls.Border barBorder;
        internal PRIRORA.WpfCustomControls.OpacityRectangle barCover;

        public OverviewSignalMeterBar()
        {
            this.UpdateScale(MeterDisplayType.GoldMeter);

            this.InitializeComponent();
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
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
            typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverviewSignalMeterBar)source;
            me.barIndex = me.BarNo;
            OnSingleMeterBarsPropertyChanged(source, e);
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
        ///     Identifies the <see cref="SingleMeterBars" /> property.
        /// </summary>
        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register(
            "SingleMeterBars",
            typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
            typeof(OverviewSignalMeterBar),
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverviewSignalMeterBar)source;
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

            me.lastUpdateTimestamp = 0;
            me.lastDb = InitDisplayDbVal;
            me.UpdateDisplay();

            me.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Gets the updated meter level (from calling MeterUpdate())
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
        /// Identifies the LargeScale dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeScaleProperty = DependencyProperty.Register(
            "LargeScale",
            typeof(bool),
            typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false, OnLargeScaleChanged));

        private static void OnLargeScaleChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var me = (OverviewSignalMeterBar)source;
            me.UpdateScale(MeterDisplayType.GoldMeter);
            me.UpdateDisplay();
        }

        /// <summary>
        /// Sets whether the meter will display -40dB to +30dB scale.
        /// </summary>
        public bool LargeScale
        {
            get { return (bool)this.GetValue(LargeScaleProperty); }
            set { this.SetValue(LargeScaleProperty, value); }
        }

        /// <summary>
        /// Identifies the Overload dependency property.
        /// </summary>
        public static readonly DependencyProperty OverloadProperty = DependencyProperty.Register(
            "Overload",
            typeof(bool),
            typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Gets a value indicating whether the meter is overloaded.
        /// </summary>
        /// <value><c>true</c> if overload; otherwise, <c>false</c>.</value>
        public bool Overload
        {
            get { return (bool)this.GetValue(OverloadProperty); }
        }

        /// <summary>
        /// Identifies the ShowOverload dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowOverloadProperty = DependencyProperty.Register(
            "ShowOverload",
            typeof(bool),
            typeof(OverviewSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>
        ///     Gets or sets a value indicating whether gets or sets whether the red LED appears when level is more than 0dB.
        /// </summary>
        public bool ShowOverload
        {
            get { return (bool)this.GetValue(ShowOverloadProperty); }
            set { this.SetValue(ShowOverloadProperty, value); }
        }

        /// <summary>
        /// Update static based on the display type.
        /// </summary>
        /// <param name="displayType">The value of sets the display type.</param>
        private void UpdateScale(MeterDisplayType displayType)
        {
            this.displayType = displayType;
            this.minScaleLinear = Math.Pow(10, 0.05 * MeterTableScale.MinScaleVal(this.displayType));
            this.maxScaleLinear = Math.Pow(10, 0.05 * MeterTableScale.MaxScaleVal(this.displayType));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.barHeight = this.barBorder.ActualHeight;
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
            this.isOverloaded = false;
            if (this.MeterInfo != null && this.IsVisible)
            {
                foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
                {
                    Debug.Assert(entry.KeyInfo != null, "entry.KeyInfo != null");
                    var meterValue = MeterSlots.GetRawMeterValue(entry);

                    double rawMeterDb;
                    if (double.IsNaN(meterValue) || meterValue <= 0.0)
                    {
                        rawMeterDb = InitDisplayDbVal;
                    }
                    else
                    {
                        // Convert to Db and Adjust so that all meters agree on scale
                        rawMeterDb = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(meterValue, this.minScaleLinear, this.maxScaleLinear));
                    }

                    maxRawMeterDb = Math.Max(maxRawMeterDb, rawMeterDb);

                    // overload is true if any meter in the bar is overloaded
                    if (!this.isOverloaded)
                    {
                        this.isOverloaded = MeterSlots.GetMeterOverload(entry);
                    }
                }
            }

            var spans = Stopwatch.GetTimestamp();
            var seconds = (double)(spans - this.lastTickTimestamp) / Stopwatch.Frequency;
            this.lastTickTimestamp = spans;
            var goUp = maxRawMeterDb >= this.lastDb;
            var deltaDb = MeterTableScale.GetScaledDeltaDb(goUp, this.lastDb, this.displayType);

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

            this.UpdateDisplay(); //We need it anywhere, because we need to handle overload item on timer tick only
        }

        /// <summary>
        /// Adjusts the margins around the rectangle indicating bar height
        /// </summary>
        private void ChangeForegroundBarHeight()
        {
            var fill = MeterTableScale.GetMeterFill(this.lastDb, this.displayType) * this.barHeight;
            fill = Math.Min(fill, this.barHeight - 1); // reduce 1px to render untill last pixel
            fill = Math.Max(fill, 0);
            var newCoverHeight = Math.Ceiling(this.barHeight - fill);
            var heightChanged = false;
            if (newCoverHeight != this.coverHeight)
            {
                this.coverHeight = newCoverHeight;
                heightChanged = true;
            }

            if (heightChanged || Stopwatch.GetTimestamp() - this.lastUpdateTimestamp > Stopwatch.Frequency * 0.2)
            {
                this.lastUpdateTimestamp = Stopwatch.GetTimestamp();
                this.barCover.Value = this.coverHeight;
            }
        }

        /// <summary>
        /// Changes the red-indicator dependency property (show red when overloaded)
        /// </summary>
        private void UpdateOverload()
        {
            var value = this.ShowOverload && this.isOverloaded;
            if (this.Overload != value)
            {
                this.SetValue(OverloadProperty, value);
            }
        }

        private void UpdateDisplay()
        {
            this.ChangeForegroundBarHeight();
            this.UpdateOverload();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += this.s_refreshTimer_Tick;
            }

            // Initialize meter level to -43dB to provide smoother animation if background was previously not updated.
            this.lastDb = InitDisplayDbVal;
            this.lastTickTimestamp = Stopwatch.GetTimestamp();
            this.UpdateDisplay();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/overviewsignalmeterbar.xa" +
                    "ml", System.UriKind.Relative);

#line 1 "..\..\helperUserControls\OverviewSignalMeterBar.xaml"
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
            this.userControl = ((OverviewSignalMeterBar)(target));

#line 4 "..\..\helperUserControls\OverviewSignalMeterBar.xaml"
            this.userControl.Loaded += new System.Windows.RoutedEventHandler(this.OnLoad);

#line default
#line hidden

#line 4 "..\..\helperUserControls\OverviewSignalMeterBar.xaml"
            this.userControl.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnload);

#line default
#line hidden
            return;
            case 2:
            this.barBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 3:
            this.barCover = ((PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
