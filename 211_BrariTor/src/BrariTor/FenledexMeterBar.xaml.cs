namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using NetworkTypes = PRIRORA.NetworkTypes;
    using System.Windows.Threading;
    using PRIRORA.DisplayUtils;
    using Utils;
    using PRIRORA.MeterSlotsLib;

    /// <summary>
    /// An FENLEDEX or FS meter bar.
    /// </summary>
    internal partial class FenledexMeterBar : UserControl
    {
        /// <summary>Initial display value for FENLEDEX.</summary>
        private const double INIT_DISPLAY_FENLEDEX_DB_VAL = 0; // Force the FENLEDEX meter to start at zero.

        /// <summary>Initial display value for FS.</summary>
        private const double INIT_DISPLAY_FS_DB_VAL = -120;

        /// <summary>Indexes to meter sources for the current bar.</summary>
        private List<int> meterIndexes;

        /// <summary>Helper field for BarNo dependency property.</summary>
        private int barNo;
        /// <summary>Initial display dB value for the current mode.</summary>
        private double initDisplayDbVal;
        /// <summary>Current display dB value.</summary>
        private double displayDbVal;
        /// <summary>Indicates whether or not the meter is in FS mode (true=FS mode; false=FENLEDEX mode).</summary>
        private bool isFsMode;
        /// <summary>Fraction of the bar height for the current display level.</summary>
        private double levelFraction;
        /// <summary>The height of the currently-filled portion of the bar.</summary>
        private double levelHeight;
        /// <summary>Height of the unfilled part of the bar as last rendered.</summary>
        private double emptyHeight;
        /// <summary>Current display dB value for the peak hold LED.</summary>
        private double peakDisplayDbVal;
        /// <summary>The height of the bar.</summary>
        private double barHeight;

        /// <summary>Helper field that retains this bar's SingleMeterBarInfo list.</summary>
        private List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        /// <summary>Meter display type for the current mode.</summary>
        private MeterDisplayType displayType = MeterDisplayType.Fenledex; // Updated to match FsMode when FsMode changes.
        /// <summary>Indicates whether or not the meter is in PeakHold mode.</summary>
        private bool peakHoldEnabled = true; // Initialized to match PeakHold visibility.
        /// <summary>Thickness for PeakHold logic.</summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="FenledexMeterBar" /> class.
        /// </summary>
        public FenledexMeterBar()
        {
            // The shared static timer is set up the same way as in the overload bar.
            this.meterIndexes = new List<int>();
            this.InitializeComponent();

            // Only the first instance creates the timer and sets its interval.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer);
                s_refreshTimer.IsEnabled = true;
            }
        } // end constructor

        /// <summary>Timer used to refresh the meter.</summary>
        private static DispatcherTimer s_refreshTimer = null;

        #region Dependency properties

        /// <summary>BarNo dependency property.</summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(FenledexMeterBar), new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        /// <summary>Identifies the SingleMeterBars dependency property.</summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
            "SingleMeterBars", 
            typeof(List<MeterFormatConverter.SingleMeterBarInfo>), 
            typeof(FenledexMeterBar), 
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));
        
        /// <summary>Identifies the PeakHoldVisibility dependency property.</summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
            "PeakHoldVisibility", 
            typeof(Visibility), 
            typeof(FenledexMeterBar), 
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));
        
        /// <summary>Identifies the FsMode dependency property.</summary>
        public static readonly DependencyProperty FsModeProperty =
            DependencyProperty.Register(
            "FsMode", 
            typeof(bool), 
            typeof(FenledexMeterBar), 
            new UIPropertyMetadata(false, OnFsModeChanged));

        /// <summary>
        /// Gets the current meter info that corresponds to the the BarNo.
        /// </summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (this.barNo >= 0 &&
                    this.barNo < this.meterBars.Count)
                {
                    return this.meterBars[this.barNo];
                }

                return null;
            } // end get
        } // end property MeterInfo

        /// <summary>Called when the BarNo dependency property changes.</summary>
        /// <param name="source">Meter bar that is changing.</param>
        /// <param name="e">Dependency property change event arguments.</param>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar control = (FenledexMeterBar)source;
            // The value is cached in a field for MeterInfo, as in the overload bar.
            control.barNo = control.BarNo;
        } // end OnBarNoPropertyChanged

        /// <summary>
        /// Gets or sets the bar no this user control represents.
        /// </summary>
        /// <remarks>
        /// Sets the associated property of the bar on this user control.
        /// </remarks>
        public int BarNo
        {
            get { return (int)this.GetValue(BarNoProperty); }
            set { this.SetValue(BarNoProperty, value); }
        } // end property BarNo

        /// <summary>Worker to retrieve the SingleMeterBars associated to this dependency property.</summary>
        /// <param name="source">Source object.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar control = (FenledexMeterBar)source;
            // A null list still clears the previous bars before collapsing.
            control.meterBars.Clear();
            if (control.SingleMeterBars == null)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            } // endif SingleMeterBars is null

            control.meterBars.AddRange(control.SingleMeterBars.ToArray());
            // BarNo must be set before the list. A later BarNo change does not re-validate it.
            if (control.barNo < 0 || control.barNo >= control.meterBars.Count)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            } // endif bar number not in SingleMeterBars

            if (control.MeterInfo != null)
            {
                control.meterIndexes.Clear();
                foreach (NetworkTypes.MeterEntry meter in control.MeterInfo.MeterEntries)
                {
                    control.meterIndexes.Add(meter.MeterNum);
                }                
            }

            // Uses the floor for the current mode. FsMode should be set first, otherwise the FENLEDEX
            // floor of 0 applies.
            control.displayDbVal = control.initDisplayDbVal;
            control.LayoutAll();
            control.Visibility = Visibility.Visible;
        } // end method OnSingleMeterBarsPropertyChanged

        /// <summary>
        /// Gets or sets the SingleMeterBars.
        /// </summary>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty); }
            set { this.SetValue(SingleMeterBarsProperty, value); }
        } // end property SingleMeterBars

        /// <summary>
        /// Called when the Peak Hold Visibility changes
        /// </summary>
        /// <param name="source">The meter bar that changed.</param>
        /// <param name="e">Dependency property change event arguments.</param>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar control = (FenledexMeterBar)source;
            if (control.PeakHoldVisibility == Visibility.Visible)
            {
                control.peakHoldEnabled = true;
            } // endif
            else
            {
                control.peakHoldEnabled = false;
            } // end else
        } // end PeakHoldVisibilityChanged

        /// <summary>
        /// Gets or sets the visibility of the Peak Hold LED.
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)this.GetValue(PeakHoldVisibilityProperty); }
            set { this.SetValue(PeakHoldVisibilityProperty, value); }
        } // end property PeakHoldVisibility

        /// <summary>
        /// Called when the FS mode property changes.
        /// </summary>
        /// <param name="source">The meter bar that changed.</param>
        /// <param name="e">Dependency property change event arguments.</param>
        private static void OnFsModeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterBar control = (FenledexMeterBar)source;
            // Switching mode changes the scale and the floor together. The current level is not
            // reset, so until the next tick it is laid out on the new scale.
            control.isFsMode = control.FsMode;
            control.displayType = control.isFsMode ? MeterDisplayType.Fs : MeterDisplayType.Fenledex;
            control.initDisplayDbVal = control.isFsMode ? INIT_DISPLAY_FS_DB_VAL : INIT_DISPLAY_FENLEDEX_DB_VAL;
            control.LayoutAll();
        } // end OnFsModeChanged

        /// <summary>
        /// Gets or sets a value indicating whether or not the meter is in FS mode (true=FS mode; false=FENLEDEX mode).
        /// </summary>
        public bool FsMode
        {
            get { return (bool)this.GetValue(FsModeProperty); }
            set { this.SetValue(FsModeProperty, value); }
        } // end property FSMode

        #endregion

        #region Event Handlers

        /// <summary>
        /// The render size changed event is raised when the actual rendering size of this control has changed.
        /// </summary>
        /// <remarks>
        /// Perform layout.
        /// </remarks>
        /// <param name="sizeInfo">Size change info.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The whole grid is the bar, because this control has no upper LED section.
            this.barHeight = this.barGrid.ActualHeight;
            this.LayoutAll();
        } // end method OnRenderSizeChanged

        /// <summary>Updates the meter level from the meter sources.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ControlProviderPaneSite.CloseConfig("FenledexMeterBar.RefreshTimerTick");
                // Get the peak level
                double maxLinearLevel = this.initDisplayDbVal;
                // Both maxima start at the mode's floor, 0 dB for FENLEDEX and -120 dB for FS. Readings
                // below the floor never show.
                double maxPeakLinearLevel = this.initDisplayDbVal;
                // A hidden bar or one without a source shows the floor at once, because this bar
                // has no ballistics.
                if (this.MeterInfo != null && this.IsVisible)
                {
                    // Scan through the meters and find the max level for all meter
                    foreach (NetworkTypes.MeterEntry meter in this.MeterInfo.MeterEntries)
                    {
                        double[] retValues = AddinLayout.DisconnectServer(meter.MeterNum, meter.MeterType);

                        double meterLevel;
                        if (double.IsNaN(retValues[0])
                            || retValues[0] <= 0.0)
                        {
                            meterLevel = this.initDisplayDbVal;
                        }
                        else
                        {
                            // No clamping to the meter range here. The level is clamped to the bar
                            // height in LayoutBar.
                            meterLevel = 20.0 * Math.Log10(retValues[0]);
                        }

                        double peakLevel;
                        if (double.IsNaN(retValues[1])
                            || retValues[1] <= 0.0)
                        {
                            peakLevel = this.initDisplayDbVal;
                        }
                        else
                        {
                            peakLevel = 20.0 * Math.Log10(retValues[1]);
                        }

                        maxLinearLevel = Math.Max(maxLinearLevel, meterLevel);
                        maxPeakLinearLevel = Math.Max(maxPeakLinearLevel, peakLevel);
                    } // end foreach index
                } // endif MeterInfo != null

                // Update display dB value variables (peak hold is left to the LayoutAll method).
                this.displayDbVal = maxLinearLevel;               
                // The peak never sits below the shown level.
                this.peakDisplayDbVal = Math.Max(maxPeakLinearLevel, this.displayDbVal);
                this.LayoutAll();
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        } // end method s_refreshTimer_Tick

        #endregion

        #region Logic

        /// <summary>Lays out all sub-elements of this control.</summary>
        private void LayoutBar()
        {
            // Meter height.
            this.levelFraction = ComponentProvider.IncreasePane(this.displayDbVal, this.displayType);
            // Capped one pixel below the top and floored at zero.
            this.levelHeight = this.levelFraction * this.barHeight;
            if (this.levelHeight > this.barHeight - 1)
            {
                this.levelHeight = this.barHeight - 1;
            } // end if
            if (this.levelHeight < 0)
            {
                this.levelHeight = 0;
            } // end if

            // Fill rectangle.
            double rectHeight = Math.Ceiling(this.barHeight - this.levelHeight);
            // The mask is only rewritten when the whole-pixel empty height changes.
            if (rectHeight != this.emptyHeight)
            {
                this.emptyHeight = rectHeight;
                this.barMask.Value = this.emptyHeight;
            } // endif
        } // end method LayoutBar

        /// <summary>Sets the position of the peak hold indicator.</summary>
        private void LayoutPeakHold()
        {
            if (this.peakHoldEnabled)
            {
                // Measured from the bar's bottom, less one pixel. It is floored at zero but not
                // capped at the top.
                double subGroup = ComponentProvider.IncreasePane(this.peakDisplayDbVal, this.displayType) * this.barHeight - 1;

                if (subGroup < 0)
                {
                    subGroup = 0;
                } // endif

                // The margin is only written when it moves.
                if (this.peakHoldMargin.Bottom != subGroup)
                {
                    this.peakHoldMargin.Bottom = subGroup;
                    this.peakHoldLed.Margin = this.peakHoldMargin;
                } // end if
            } // endif
        } // end method LayoutPeakHold

        /// <summary>Performs the layout operations.</summary>
        private void LayoutAll()
        {
            this.LayoutBar();
            this.LayoutPeakHold();
        } // end method LayoutAll

        /// <summary>Handles the Loaded event of the FenledexMeterBar control. Starts updating the meter.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                // The peak value is not reset on load, so the LED keeps its last spot until the
                // next tick.
                this.displayDbVal = this.initDisplayDbVal;
                this.LayoutAll();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                } // endif s_refreshTimer not null
            } // endif IsVisible
        } // end method OnLoad

        /// <summary>Handles the Unloaded event of the FenledexMeterBar control. Stops updating the meter.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            } // endif
        } // end method OnUnload

        /// <summary>Visibility changed callback.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // The first sample is taken at once, then the bar subscribes. Loaded removes any
                // earlier subscription before adding its own, so the handler runs once per tick.
                this.s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                    return;
                } // endif s_refreshTimer not null
            }
            else if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
            } // end else stop timer
        } // end method OnVisibilityChanged

        #endregion
    } // end class FenledexMeterBar
} // end namespace BrariTor

namespace PRIRORA.BrariTor.Helper
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Utils;
    using PRIRORA.UtilsLib;

    /// <summary>Image file to WPF converter.
    /// Used to convert a filename or fully qualified path of an image file into an embedded resource URI for image loading.
    /// </summary>
    public sealed class ImageConverter : IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageConverter" /> class.
        /// </summary>
        public ImageConverter()
        {
        }

        /// <summary>Unique class instance.</summary>
        private static readonly ImageConverter s_instance = new ImageConverter();

        /// <summary>Gets the static instance of the <see cref="ImageConverter"/> class.</summary>
        public static ImageConverter Instance
        {
            get { return s_instance; }
        }

        /// <summary>Converts image paths to WPF images.</summary>
        /// <param name="value">The image file path.</param>
        /// <param name="targetType">The target image type, not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>The converted image.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a string is passed on as null. Images are looked up or cached
            // by the shared storage.
            return Singleton<CategoryStorage>.Instance.FindOrAddImage(value as string);
        } // end method Convert

        /// <summary>Converts back, not supported.</summary>
        /// <param name="value">Not supported.</param>
        /// <param name="targetType">Not supported.</param>
        /// <param name="parameter">Not supported.</param>
        /// <param name="culture">Not supported.</param>
        /// <returns>Nothing.</returns>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        } // end method ConvertBack
    } // End of Class ImageConverter
} // End of NameSpace PRIRORA.BrariTor.Helper
