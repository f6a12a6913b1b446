namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using PRIRORA.DisplayUtils;
    using Utils;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.UtilsLib;
    using NetworkTypes = PRIRORA.NetworkTypes;

    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class OverloadableSignalMeterBar : UserControl
    {
        /// <summary>
        /// The display type is fixed, so the linear bounds and every level-to-height mapping in
        /// this bar use the same meter scale.
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.DfsLevel;
        /// <summary>
        /// Starting, reset and fallback level in dB. A reading that is NaN or not positive is shown
        /// as this value instead of taking the log of zero.
        /// </summary>
        private const double InitDisplayDbVal = -43;
        
        /// <summary>Linear max value.</summary>
        private readonly double linearMaxVal = Math.Pow(10, 0.05 * ComponentProvider.OrderTreeNode(DisplayType));
        /// <summary>Linear min value for the meter.</summary>
        private readonly double linearMinVal = Math.Pow(10, 0.05 * ComponentProvider.DisableBookmark(DisplayType));

        /// <summary>Indexes to meter sources for the current bar.</summary>
        private readonly List<int> meterIndexes;

        /// <summary>Helper field for BarNo dependency property.</summary>
        private int barNo;
        /// <summary>Fraction of the total height for the current display level.</summary>
        private double levelFraction;
        /// <summary>Height corresponding to the current display level.</summary>
        private double levelHeight;
        /// <summary>Height of the unfilled part of the bar as last rendered.</summary>
        private double emptyHeight;
        /// <summary>Current display DB value.</summary>
        private double displayDbVal = InitDisplayDbVal;
        /// <summary>Current display DB value for peak hold.</summary>
        private double peakDisplayDbVal = InitDisplayDbVal;
        /// <summary>Indicates whether the peak hold indicator is shown.</summary>
        private bool peakHoldEnabled = true;
        /// <summary>True when there is a possible signal overload condition at 0dB.</summary>
        private bool isOverload0dB;
        /// <summary>True when there is a possible signal overload condition at 6dB.</summary>
        private bool isOverload6dB;
        /// <summary>Timer used to refresh the meter.</summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>Stores the last timestamp for computing the time delta between calls.</summary>
        private long lastTimestamp;
        /// <summary>The last time an overload at 6dB was detected.</summary>
        private long lastOverloadTimestamp;
        /// <summary>The height of this user control.</summary>
        private double totalHeight;
        /// <summary>The height of the bar portion of this user control.</summary>
        private double barHeight;
        /// <summary>The height of the arrow and LED portion of this user control.</summary>
        private double ledHeight;
        /// <summary>Helper field that retains this bar's SingleMeterBarInfo list.</summary>
        private readonly List<MeterFormatConverter.SingleMeterBarInfo> meterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
        /// <summary>Margin for the peak hold indicators.</summary>
        private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);

        /// <summary>
        /// Every instance shares one static timer. The first bar constructed creates and starts it,
        /// and each bar attaches its own Tick handler while it is loaded and visible.
        /// </summary>
        public OverloadableSignalMeterBar()
        {
            this.meterIndexes = new List<int>();
            this.InitializeComponent();

            // The null check means only the first instance sets the interval. Later instances
            // reuse the running timer and never change it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                                    {
                                        Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer),
                                        IsEnabled = true,
                                    };
            } // endif static timer is null
        } // end constructor

        #region Dependency properties

        /// <summary>Identifies the BarNo dependency property.</summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register(
            "BarNo", 
            typeof(int), 
            typeof(OverloadableSignalMeterBar), 
            new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

        /// <summary>Identifies the SingleMeterBars dependency property.</summary>
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
            "SingleMeterBars", 
            typeof(List<MeterFormatConverter.SingleMeterBarInfo>), 
            typeof(OverloadableSignalMeterBar), 
            new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        /// <summary>Identifies the Overload0dB dependency property.</summary>
        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register(
            "Overload0dB",
            typeof(bool),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>Identifies the Overload6dB dependency property.</summary>
        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register(
            "Overload6dB",
            typeof(bool),
            typeof(OverloadableSignalMeterBar),
            new UIPropertyMetadata(false));

        /// <summary>Identifies the PeakHoldVisibility dependency property.</summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
            "PeakHoldVisibility", 
            typeof(Visibility), 
            typeof(OverloadableSignalMeterBar), 
            new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

        /// <summary>Gets the current meter info that corresponds to BarNo.</summary>
        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                // A BarNo of -1 (the default) or an index past the list yields null. Callers treat
                // null as having nothing to meter.
                if (this.barNo >= 0 && 
                    this.barNo < this.meterBars.Count)
                {
                    return this.meterBars[this.barNo];
                }

                return null;
            } // end get MeterInfo
        } // end property MeterInfo

        /// <summary>BarNo property changed callback.</summary>
        /// <param name="source">Source object.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar control = (OverloadableSignalMeterBar)source;
            // The value is kept in a field so MeterInfo can read it on every tick without a
            // dependency property lookup.
            control.barNo = control.BarNo;
            if (control.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        } // end OnBarNoPropertyChanged

        /// <summary>Gets or sets the bar no this user control represents.</summary>
        /// <remarks>
        /// Sets the associated property of the bar on this user control.
        /// </remarks>
        public int BarNo
        {
            get { return (int)this.GetValue(BarNoProperty); }
            set { this.SetValue(BarNoProperty, value); }
        } // end property BarNo

        /// <summary>SingleMeterBars property changed.</summary>
        /// <param name="source">The control that changed.</param>
        /// <param name="e">Dependency property change event arguments.</param>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar control = (OverloadableSignalMeterBar)source;
            // The local copy is cleared before the null check, so a null list also drops the
            // previous bars and leaves MeterInfo null.
            control.meterBars.Clear();
            if (control.SingleMeterBars == null)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            } // endif SingleMeterBars is null

            // The entries are copied, so later changes to the bound list are not seen until the
            // property is set again.
            control.meterBars.AddRange(control.SingleMeterBars.ToArray());
            // Changing BarNo later re-runs this check and rebuilds meterIndexes against the
            // current list.
            if (control.barNo < 0 || control.barNo >= control.meterBars.Count)
            {
                control.Visibility = Visibility.Collapsed;
                return;
            } // endif bar number not in SingleMeterBars

            // Clears the 6 dB hold start so a new bar set does not inherit the old hold time.
            control.lastOverloadTimestamp = 0;
            if (control.MeterInfo != null)
            {
                control.meterIndexes.Clear();
                foreach (NetworkTypes.MeterEntry meter in control.MeterInfo.MeterEntries)
                {
                    control.meterIndexes.Add(meter.MeterNum);
                }
            }

            // The level restarts from the floor, so the new sources rise in through the ballistics
            // instead of jumping from the previous level.
            control.displayDbVal = InitDisplayDbVal;
            control.LayoutAll();
            control.Visibility = Visibility.Visible;
        } // end method OnSingleMeterBarsPropertyChanged

        /// <summary>Gets or sets the SingleMeterBars property.</summary>
        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)this.GetValue(SingleMeterBarsProperty); }
            set { this.SetValue(SingleMeterBarsProperty, value); }
        } // end property SingleMeterBars

        /// <summary>Gets the Overload0dB property.</summary>
        public bool Overload0dB
        {
            // Read-only from outside. LayoutOverloadIndicators writes it through SetValue on every
            // layout pass.
            get { return (bool)this.GetValue(Overload0dBProperty); }
        } // end property Overload0dB

        /// <summary>Gets the Overload6dB property.</summary>
        public bool Overload6dB
        {
            get { return (bool)this.GetValue(Overload6dBProperty); }
        } // end property Overload6dB

        /// <summary>Peak Hold visibility changed callback.</summary>
        /// <param name="source">Source object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            OverloadableSignalMeterBar control = (OverloadableSignalMeterBar)source;
            control.peakHoldEnabled = control.PeakHoldVisibility == Visibility.Visible;
        } // end PeakHoldVisibilityChanged

        /// <summary>Gets or sets the visibility of the Peak Hold LED.</summary>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)this.GetValue(PeakHoldVisibilityProperty); }
            set { this.SetValue(PeakHoldVisibilityProperty, value); }
        } // end property PeakHoldVisibility

        /// <summary>Gets or sets the current display db.</summary>
        public double DbLevel
        {
            get { return this.displayDbVal; }
            set { this.displayDbVal = value; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The render size changed event is raised when the actual rendering size of this control has changed.
        /// </summary>
        /// <param name="sizeInfo">Size change info.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The lower grid takes 4/5 of the height and the upper grid 1/5, from the row star
            // sizes. For example, 100 px splits into barHeight 80 and ledHeight 20, giving
            // totalHeight 100 without the frame borders.
            this.barHeight = this.lowerSectionGrid.ActualHeight;
            this.ledHeight = this.upperSectionGrid.ActualHeight;
            this.totalHeight = this.barHeight + this.ledHeight;
            this.LayoutAll();
        } // end method OnRenderSizeChanged

        /// <summary>Updates the meter level from the meter sources.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // This call and the one in the finally block are paired, so the second runs even
                // if reading a meter throws.
                ControlProviderPaneSite.CloseConfig("OverloadableSignalMeterBar.RefreshTimerTick");
                // Get the peak level
                double maxLinearLevel = InitDisplayDbVal;
                // This starts in dB even though the name says linear. Both running maxima hold dB
                // values from here on.
                double maxPeakLinearLevel = InitDisplayDbVal;
                // A hidden bar or one without a source skips sampling, so the level decays toward
                // -43 dB.
                if (this.MeterInfo != null && this.IsVisible)
                {
                    // The 0 dB flag is recomputed on each tick, with no hold time, unlike the 6 dB
                    // flag.
                    this.isOverload0dB = false;
                    // Scan through the meters and find the max level for all meter
                    foreach (NetworkTypes.MeterEntry meter in this.MeterInfo.MeterEntries)
                    {
                        // Index 0 is the metered level and index 1 is the peak. Both are linear
                        // amplitudes turned to dB as 20·log10.
                        double[] retValues = AddinLayout.DisconnectServer(meter.MeterNum, meter.MeterType);

                        double meterLevel;
                        if (double.IsNaN(retValues[0])
                            || retValues[0] <= 0.0)
                        {
                            meterLevel = InitDisplayDbVal;
                        }
                        else
                        {
                            // Only the meter level passes through the linear max/min bounds. The
                            // peak is converted unbounded, so it can sit above the bar's range.
                            meterLevel = 20.0 * Math.Log10(DockingPaneConverterPaneSite.LoadMenuItem(retValues[0], this.linearMaxVal, this.linearMinVal));
                        }

                        double peakLevel;
                        if (double.IsNaN(retValues[1])
                            || retValues[1] <= 0.0)
                        {
                            peakLevel = InitDisplayDbVal;
                        }
                        else
                        {
                            // For example, a linear 2.0 gives about +6.02 dB and 0.5 gives about
                            // -6.02 dB.
                            peakLevel = 20.0 * Math.Log10(retValues[1]);
                        }
                        
                        maxLinearLevel = Math.Max(maxLinearLevel, meterLevel);
                        maxPeakLinearLevel = Math.Max(maxPeakLinearLevel, peakLevel);

                        if (!this.isOverload0dB)
                        {
                            // One source reporting overload is enough, so later sources are not
                            // queried once the flag is set.
                            this.isOverload0dB = AddinLayout.AttachContext(meter.MeterNum, meter.MeterType);
                        } // end if
                    } // end foreach meter in MeterInfo
                } // endif MeterInfo != null

                // Perform ballistics integration
                long currentTime = System.Diagnostics.Stopwatch.GetTimestamp();
                {
                    // The first tick sees lastTimestamp 0, so elapsedTime spans the whole
                    // Stopwatch time. The clamps below keep that jump from overshooting the
                    // target.
                    double elapsedTime = ((double)(currentTime - this.lastTimestamp)) / System.Diagnostics.Stopwatch.Frequency;
                    this.lastTimestamp = currentTime;

                    // True means rising toward the target and false means falling. This choice
                    // selects which ballistics rate applies.
                    bool displayDirection = maxLinearLevel >= this.displayDbVal;
                    {
                        // The rate is scaled by the seconds elapsed. For example, 20 dB/s over
                        // 0.05 s gives a 1 dB step.
                        double ballisticsValue = ComponentProvider.UncheckAddin(displayDirection, this.displayDbVal, DisplayType);
                        ballisticsValue *= elapsedTime;
                        if (displayDirection)
                        {
                            // Clamped so a rise never overshoots the target. The falling branch
                            // relies on the rate being negative, so Math.Max caps the drop at the
                            // target.
                            ballisticsValue = Math.Min(ballisticsValue, maxLinearLevel - this.displayDbVal);
                        }
                        else
                        {
                            ballisticsValue = Math.Max(ballisticsValue, maxLinearLevel - this.displayDbVal);
                        } // endif

                        this.displayDbVal += ballisticsValue;
                        // The peak is never shown below the current smoothed level.
                        this.peakDisplayDbVal = Math.Max(maxPeakLinearLevel, this.displayDbVal);

                        // Process overload
                        if (maxLinearLevel >= 6)
                        {
                            // Each tick at or above 6 dB restarts the hold timer, so the LED stays
                            // lit while the overload continues.
                            this.isOverload6dB = true;
                            this.lastOverloadTimestamp = currentTime;
                        } // endif
                        else if (this.isOverload6dB)
                        {
                            // isOverload6dB is true, check to see if the hold time has expired
                            bool infiniteDuration = Singleton<TeltanexContext>.Instance.UncheckMemory == 61;
                            // The hold length in seconds comes from UncheckMemory. The value 61
                            // means a hold of int.MaxValue seconds, so the LED is effectively
                            // latched.
                            if (currentTime - this.lastOverloadTimestamp > System.Diagnostics.Stopwatch.Frequency 
                                * (infiniteDuration ? int.MaxValue : Singleton<TeltanexContext>.Instance.UncheckMemory))
                            {
                                this.isOverload6dB = false;
                            } // endif
                        } // endif
                        
                        this.LayoutAll();
                    }
                }
            }
            finally
            {
                // This always runs and pairs with CloseConfig above.
                ControlProviderPaneSite.DisableNode();
            }
        } // end method s_refreshTimer_Tick

        #endregion

        #region Logic

        /// <summary>Lays out all sub-elements of this control.</summary>
        private void LayoutBar()
        {
            // The fraction is taken of totalHeight, so the level spans the upper section as well
            // as the bar.
            this.levelFraction = ComponentProvider.IncreasePane(this.displayDbVal, DisplayType);
            this.levelHeight = this.levelFraction * this.totalHeight;
            // Capped one pixel below the top and floored at zero, so the mask height stays within
            // 1..totalHeight.
            if (this.levelHeight > this.totalHeight - 1)
            {
                this.levelHeight = this.totalHeight - 1;
            } // end if
            if (this.levelHeight < 0)
            {
                this.levelHeight = 0;
            } // end if

            // Rounded up to whole pixels. The masks are only written when the rounded height
            // changes, which avoids redundant layout work on each tick.
            double subGroup = Math.Ceiling(this.totalHeight - this.levelHeight);
            if (subGroup != this.emptyHeight)
            {
                this.emptyHeight = subGroup;

                // The masks cover from the top down. The upper section absorbs up to ledHeight and
                // the rest spills into the lower section. For example, with ledHeight 20 and empty
                // 35, the masks are 20 and 15.
                if (this.emptyHeight > this.ledHeight)
                {
                    // Upper section fully masked, lower section partially masked.
                    this.upperSectionMask.Value = this.ledHeight;
                    this.lowerSectionMask.Value = this.emptyHeight - this.ledHeight;
                } // endif
                else
                {
                    // Only the upper section is masked.
                    this.upperSectionMask.Value = this.emptyHeight;
                    this.lowerSectionMask.Value = 0;
                } // end else
            } // end if
        } // end method LayoutBar

        /// <summary>Sets the position of the peak hold indicator.</summary>
        private void LayoutPeakHold()
        {
            if (this.peakHoldEnabled)
            {
                // The height is measured from the bottom of the whole control, less one pixel for
                // the 2 px LED.
                double peakLevelHeight =
                    ComponentProvider.IncreasePane(this.peakDisplayDbVal, DisplayType) * this.totalHeight - 1;
                if (peakLevelHeight < 0)
                {
                    peakLevelHeight = 0;
                } // endif

                // Below the bar's top, the lower LED is used with margin measured from the lower
                // bottom. Above it, the upper LED is offset by barHeight. Only one LED is opaque
                // at a time.
                if (peakLevelHeight <= this.barHeight - 1)
                {
                    // One shared margin value serves both LEDs. Comparing it against the height in
                    // the section's own terms skips the Margin write when nothing has moved.
                    if (this.peakHoldMargin.Bottom != peakLevelHeight)
                    {
                        this.upperPeakHoldLed.Opacity = 0;
                        this.lowerPeakHoldLed.Opacity = 1;
                        this.peakHoldMargin.Bottom = peakLevelHeight;
                        this.lowerPeakHoldLed.Margin = this.peakHoldMargin;
                    } // end if
                } // end if
                else if (this.peakHoldMargin.Bottom != peakLevelHeight - this.barHeight)
                {
                    this.upperPeakHoldLed.Opacity = 1;
                    this.lowerPeakHoldLed.Opacity = 0;
                    this.peakHoldMargin.Bottom = peakLevelHeight - this.barHeight;
                    this.upperPeakHoldLed.Margin = this.peakHoldMargin;
                } // end else
            } // endif
        } // endif -- LayoutPeakHold

        /// <summary>Sets the state of the overload indicators.</summary>
        private void LayoutOverloadIndicators()
        {
            if (this.isOverload0dB)
            {
                if (this.overload0dBLed.Visibility != Visibility.Visible)
                {
                    this.overload0dBLed.Visibility = Visibility.Visible;
                    this.overload0dBBorder.Visibility = Visibility.Visible;
                } // endif
            } // endif
            else 
            {
                if (this.overload0dBLed.Visibility != Visibility.Hidden)
                {
                    this.overload0dBLed.Visibility = Visibility.Hidden;
                    this.overload0dBBorder.Visibility = Visibility.Hidden;
                }
            } // end else if disabled
            
            // The dependency property is written on every pass so bindings track the flag even
            // when the LED is already in the right state.
            this.SetValue(Overload0dBProperty, this.isOverload0dB);

            if (this.isOverload6dB)
            {
                if (this.overload6dBLed.Visibility != Visibility.Visible)
                {
                    this.overload6dBLed.Visibility = Visibility.Visible;
                    this.overload6dBBorder.Visibility = Visibility.Visible;
                } // endif
            } // endif
            else
            {
                if (this.overload6dBLed.Visibility != Visibility.Hidden)
                {
                    this.overload6dBLed.Visibility = Visibility.Hidden;
                    this.overload6dBBorder.Visibility = Visibility.Hidden;
                }
            } // end else if disabled

            this.SetValue(Overload6dBProperty, this.isOverload6dB);
        } // end method LayoutOverloadIndicators

        /// <summary>Performs all of the layout operations at once.</summary>
        private void LayoutAll()
        {
            // Order matters only in that the bar and the peak hold both read the heights set by
            // OnRenderSizeChanged.
            this.LayoutBar();
            this.LayoutPeakHold();
            this.LayoutOverloadIndicators();
        } // end method LayoutAll

        /// <summary>Handles the Loaded event of the OverloadableMeterBar control. Starts updating the meter.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A bar loaded while hidden does not subscribe here. OnVisibilityChanged subscribes it
            // once it becomes visible.
            if (this.IsVisible)
            {
                this.displayDbVal = InitDisplayDbVal;
                this.peakDisplayDbVal = InitDisplayDbVal;
                this.LayoutAll();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                } // endif s_refreshTimer not null
            } // endif IsVisible
        } // end method OnLoad

        /// <summary>Handles the Unloaded event of the OverloadableMeterBar control. Stops updating the meter.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // -= is a no-op when the handler is not attached, so unloading twice is harmless.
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
                // Refreshes at once so a newly shown bar does not wait a full interval. The sender
                // is passed on and the event args are null, which the handler ignores.
                this.s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    // If Loaded also subscribed, the handler runs twice per tick until one
                    // unsubscribe. Only one -= runs per Unloaded or hide.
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
    } // end class OverloadableSignalMeterBar
} // end namespace BrariTor
