namespace FrontPanel.Shared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;

    using PRIRORA.MeterSlotsLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Interaction logic for PhaseScopeSignalMeterBar.xaml.
    /// </summary>
    public partial class PhaseScopeSignalMeterBar
    {
        #region Definitions
        /// <summary>
        /// The maximum signal level used when converting to dB.
        /// </summary>
        private const double MaxSignalLevel = 1e10;

        /// <summary>
        /// To ensure we don't sample on the same timer tick instant to give meter readings we multiply the rate used for peak meter illuminations by this factor
        /// </summary>
        private const double MeterReadingUpdateFactor = 4;

        /// <summary>
        /// The display type to use when querying the run rate for meters
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.PhaseScope;
        #endregion

        #region Constants
        /// <summary>
        /// Minimum meter display dB value.
        /// </summary>
        private const double MinDisplayDbVal = -120.0;

        /// <summary>
        /// Maximum meter display dB value.
        /// </summary>
        private const double MaxDisplayDbVal = 0.0;
        #endregion

        #region Fields
        /// <summary>
        /// Dispatcher timer.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Dispatcher timer.
        /// </summary>
        private static DispatcherTimer s_refreshMeterReadingTimer;

        /// <summary>
        /// High performance counter timestamp of the last ballistics update.
        /// </summary>
        private long m_ticksPerSecond;

        /// <summary>
        /// Display state variables.
        /// </summary>
        private double m_signalLevelDb = MinDisplayDbVal;
        /// <summary>
        /// Peak level held for the peak-hold marker, in dB, and always kept no higher than
        /// MaxDisplayDbVal after each refresh tick.
        /// </summary>
        private double m_peakCacheDb = MinDisplayDbVal;
        /// <summary>
        /// Attack coefficient derived from the default of 10.0, with true marking it as the attack
        /// case; OnAttackChanged replaces it when Attack is set.
        /// </summary>
        private double m_attack = QueueSetRegistryTree.DisconnectAspectAndTestStream(10.0, true);
        /// <summary>
        /// Release coefficient derived from the default of 500.0, with false marking it as the
        /// release case; OnReleaseChanged replaces it when Release is set.
        /// </summary>
        private double m_release = QueueSetRegistryTree.DisconnectAspectAndTestStream(500.0, false);
        #endregion

        #region Construction / Destruction
        /// <summary>
        /// Initializes a new instance of the <see cref="PhaseScopeSignalMeterBar"/> class.
        /// </summary>
        public PhaseScopeSignalMeterBar()
        {
            InitializeComponent();

            // Tick handlers are attached only while the control is visible, so hidden bars cost
            // nothing on the shared timers.
            this.IsVisibleChanged += this.OnVisibilityChanged;

            // Both timers are static and shared by every meter bar, so only the first instance
            // creates them; later instances just subscribe through OnVisibilityChanged.
            if (s_refreshTimer == null)
            {
                // Send priority keeps meter ticks ahead of ordinary dispatcher work so the bar
                // motion stays smooth.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                    {
                        Interval = TimeSpan.FromMilliseconds(QueueSetRegistryTree.variableCountAndcancelInitialized),
                        IsEnabled = true
                    };
            }

            if (s_refreshMeterReadingTimer == null)
            {
                // This runs at four times the refresh interval, so the numeric reading changes
                // more slowly than the bar and the two timers do not fire on every same instant.
                s_refreshMeterReadingTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds((QueueSetRegistryTree.variableCountAndcancelInitialized * MeterReadingUpdateFactor)),
                    IsEnabled = true
                };
            }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterEntry"/>.
        /// </summary>
        public static readonly DependencyProperty SourceInfoListProperty = DependencyProperty.Register(
            "SourceInfoList", 
            typeof(List<MeterPrepareEventArgs.DspPeakSourceInfo>),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(OnSourceInfoListChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterEntry"/>.
        /// </summary>
        public static readonly DependencyProperty AttackProperty = DependencyProperty.Register(
            "Attack",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(OnAttackChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterEntry"/>.
        /// </summary>
        public static readonly DependencyProperty ReleaseProperty = DependencyProperty.Register(
            "Release",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(OnReleaseChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterType"/>.
        /// </summary>
        public static readonly DependencyProperty MeterTypeProperty = DependencyProperty.Register(
            "MeterType", 
            typeof(PhaseScopeMeterType), 
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(PhaseScopeMeterType.Bargraph, OnMeterTypeChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PeakHoldTime"/>.
        /// </summary>
        public static readonly DependencyProperty PeakHoldTimeProperty = DependencyProperty.Register(
            "PeakHoldTime",
            typeof(PhaseScopePeakHoldTime),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(PhaseScopePeakHoldTime.Infinite, OnPeakHoldTimeChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterReading"/>.
        /// </summary>
        public static readonly DependencyProperty MeterReadingProperty = DependencyProperty.Register(
            "MeterReading",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(0.0));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="MeterReading"/>.
        /// </summary>
        public static readonly DependencyProperty MeterReadingColourProperty = DependencyProperty.Register(
            "MeterReadingColour",
            typeof(LedColourType),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(LedColourType.Invisible));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="ReferenceColour"/>.
        /// </summary>
        public static readonly DependencyProperty ReferenceColourProperty = DependencyProperty.Register(
            "ReferenceColour",
            typeof(LedColourType),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(LedColourType.Yellow));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="ReferenceDb"/>.
        /// </summary>
        public static readonly DependencyProperty ReferenceDbProperty = DependencyProperty.Register(
            "ReferenceDb",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(OnReferenceDbChanged));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PeakColour"/>.
        /// </summary>
        public static readonly DependencyProperty PeakColourProperty = DependencyProperty.Register(
            "PeakColour",
            typeof(LedColourType),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(LedColourType.Green));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="Label"/>.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PhaseScopeMeterBarLabelTextStyle"/>.
        /// </summary>
        public static readonly DependencyProperty PhaseScopeMeterBarLabelTextStyleProperty = DependencyProperty.Register(
            "PhaseScopeMeterBarLabelTextStyle",
            typeof(Style),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(null));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PeakHoldVisibility"/>.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register(
            "PeakHoldVisibility",
            typeof(Visibility),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PeakHoldLevelProportion"/>.
        /// </summary>
        public static readonly DependencyProperty PeakHoldLevelProportionProperty = DependencyProperty.Register(
            "PeakHoldLevelProportion",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(0.0));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PlotMaskProportion"/>.
        /// </summary>
        public static readonly DependencyProperty PlotMaskProportionProperty = DependencyProperty.Register(
            "PlotMaskProportion",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(0.0));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="UpperFillProportion"/>.
        /// </summary>
        public static readonly DependencyProperty UpperFillProportionProperty = DependencyProperty.Register(
            "UpperFillProportion",
            typeof(double),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(0.0));

        /// <summary>
        /// <see cref="DependencyProperty"/> for the <see cref="PhaseScopeSignalMeterBarBorderStyle"/>.
        /// </summary>
        public static readonly DependencyProperty PhaseScopeSignalMeterBarBorderStyleProperty = DependencyProperty.Register(
            "PhaseScopeSignalMeterBarBorderStyle",
            typeof(Style),
            typeof(PhaseScopeSignalMeterBar),
            new PropertyMetadata(null));
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the <see cref="MeterEntry"/>
        /// </summary>
        public List<MeterPrepareEventArgs.DspPeakSourceInfo> SourceInfoList
        {
            get
            {
                return (List<MeterPrepareEventArgs.DspPeakSourceInfo>)this.GetValue(SourceInfoListProperty);
            }

            set
            {
                this.SetValue(SourceInfoListProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Attack"/>
        /// </summary>
        public double Attack
        {
            get
            {
                return (double)this.GetValue(AttackProperty);
            }

            set
            {
                this.SetValue(AttackProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Release"/>
        /// </summary>
        public double Release
        {
            get
            {
                return (double)this.GetValue(ReleaseProperty);
            }

            set
            {
                this.SetValue(ReleaseProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MeterType"/>
        /// </summary>
        public PhaseScopeMeterType MeterType
        {
            get
            {
                return (PhaseScopeMeterType)this.GetValue(MeterTypeProperty);
            }

            set
            {
                this.SetValue(MeterTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PeakHoldTime"/>
        /// </summary>
        public PhaseScopePeakHoldTime PeakHoldTime
        {
            get
            {
                return (PhaseScopePeakHoldTime)this.GetValue(PeakHoldTimeProperty);
            }

            set
            {
                this.SetValue(PeakHoldTimeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MeterReading"/>.
        /// </summary>
        public double MeterReading
        {
            get
            {
                return (double)this.GetValue(MeterReadingProperty);
            }

            set
            {
                this.SetValue(MeterReadingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MeterReadingColour"/>.
        /// </summary>
        public LedColourType MeterReadingColour
        {
            get
            {
                return (LedColourType)this.GetValue(MeterReadingColourProperty);
            }

            set
            {
                this.SetValue(MeterReadingColourProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ReferenceColour"/>.
        /// </summary>
        public LedColourType ReferenceColour
        {
            get
            {
                return (LedColourType)this.GetValue(ReferenceColourProperty);
            }

            set
            {
                this.SetValue(ReferenceColourProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ReferenceDb"/>
        /// </summary>
        public double ReferenceDb
        {
            get
            {
                return (double)this.GetValue(ReferenceDbProperty);
            }

            set
            {
                this.SetValue(ReferenceDbProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value for the <see cref="PeakColour"/>
        /// </summary>
        public LedColourType PeakColour
        {
            get
            {
                return (LedColourType)this.GetValue(PeakColourProperty);
            }

            set
            {
                this.SetValue(PeakColourProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Label"/>
        /// </summary>
        public string Label
        {
            get
            {
                return (string)this.GetValue(LabelProperty);
            }

            set
            {
                this.SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value for the <see cref="PhaseScopeMeterBarLabelTextStyle"/>
        /// </summary>
        public Style PhaseScopeMeterBarLabelTextStyle
        {
            get
            {
                return (Style)this.GetValue(PhaseScopeMeterBarLabelTextStyleProperty);
            }

            set
            {
                this.SetValue(PhaseScopeMeterBarLabelTextStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value for the <see cref="PeakHoldVisibility"/>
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
        /// Gets or sets the <see cref="PeakHoldLevelProportion"/>.
        /// </summary>
        public double PeakHoldLevelProportion
        {
            get
            {
                return (double)this.GetValue(PeakHoldLevelProportionProperty);
            }

            set
            {
                this.SetValue(PeakHoldLevelProportionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PlotMaskProportion"/>
        /// </summary>
        public double PlotMaskProportion
        {
            get
            {
                return (double)this.GetValue(PlotMaskProportionProperty);
            }

            set
            {
                this.SetValue(PlotMaskProportionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="UpperFillProportion"/>
        /// </summary>
        public double UpperFillProportion
        {
            get
            {
                return (double)this.GetValue(UpperFillProportionProperty);
            }

            set
            {
                this.SetValue(UpperFillProportionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PhaseScopeSignalMeterBarBorderStyle"/>
        /// </summary>
        public Style PhaseScopeSignalMeterBarBorderStyle
        {
            get
            {
                return (Style)this.GetValue(PhaseScopeSignalMeterBarBorderStyleProperty);
            }

            set
            {
                this.SetValue(PhaseScopeSignalMeterBarBorderStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the leg number within the <see cref="SourceInfoList"/>.
        /// </summary>
        public int LegNum { get; set; }

        /// <summary>
        /// Gets the <see cref="MeterEntry"/>.
        /// </summary>
        private MeterEntry SignalMeterEntry { get; set; }

        /// <summary>
        /// Gets the <see cref="MeterEntry"/>.
        /// </summary>
        private MeterEntry PeakHoldMeterEntry { get; set; }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Invoked when the <see cref="SourceInfoListProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnSourceInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar phaseScopeMeterBar = source as PhaseScopeSignalMeterBar;
            if (phaseScopeMeterBar == null)
            {
                return;
            }

            // A null list leaves the last bound entries, label and state as they were.
            if (phaseScopeMeterBar.SourceInfoList == null)
            {
                return;
            }

            // Entries must be rebound before the state reset so the next tick reads the new leg;
            // ResetState also restarts the elapsed-time baseline, which stops the first tick from
            // seeing a huge time gap.
            phaseScopeMeterBar.RebuildImage();
            // ConfigureAttackAndRelease copies m_signalLevelDb into the peak cache, so it must run
            // after ResetState to start the peak at the floor.
            phaseScopeMeterBar.ResetState();
            phaseScopeMeterBar.ConfigureAttackAndRelease();
        }

        /// <summary>
        /// Invoked when the <see cref="AttackProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnAttackChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar phaseScopeMeterBar = source as PhaseScopeSignalMeterBar;
            // Both guards here ignore foreign senders and unset or non-double values, so m_attack
            // keeps its last value.
            if (phaseScopeMeterBar == null || !(e.NewValue is double))
            {
                return;
            }

            phaseScopeMeterBar.m_attack = QueueSetRegistryTree.DisconnectAspectAndTestStream((double)e.NewValue, true);
        }

        /// <summary>
        /// Invoked when the <see cref="ReleaseProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnReleaseChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar phaseScopeMeterBar = source as PhaseScopeSignalMeterBar;
            if (phaseScopeMeterBar == null || !(e.NewValue is double))
            {
                return;
            }

            phaseScopeMeterBar.m_release = QueueSetRegistryTree.DisconnectAspectAndTestStream((double)e.NewValue, false);
        }

        /// <summary>
        /// Invoked when the <see cref="MeterTypeProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnMeterTypeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar phaseScopeMeterBar = source as PhaseScopeSignalMeterBar;
            if (phaseScopeMeterBar == null || !(e.NewValue is PhaseScopeMeterType))
            {
                return;
            }

            // Switching between 20·log10 and 10·log10 scaling changes the dB meaning of the stored
            // level, so the level and peak restart from the floor.
            phaseScopeMeterBar.ResetState();
            phaseScopeMeterBar.ConfigureAttackAndRelease();
        }

        /// <summary>
        /// Invoked when the <see cref="PeakHoldTimeProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnPeakHoldTimeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar phaseScopeMeterBar = source as PhaseScopeSignalMeterBar;
            if (phaseScopeMeterBar == null)
            {
                return;
            }

            // Only Off hides the marker; UpdatePeakHold then pins its proportion to 0.
            phaseScopeMeterBar.PeakHoldVisibility = phaseScopeMeterBar.PeakHoldTime == PhaseScopePeakHoldTime.Off ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Invoked when the <see cref="ReferenceDbProperty"/> is changed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnReferenceDbChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar meterBar = source as PhaseScopeSignalMeterBar;
            if (meterBar == null)
            {
                return;
            }

            // The reference level drives both the upper fill boundary and the peak colour, so both
            // are refreshed together.
            meterBar.UpdateUpperFillProportion();
            meterBar.UpdateReferenceColour();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resets the cached peak level to the current signal level.
        /// </summary>
        public void ConfigureAttackAndRelease()
        {
            // In spite of its name, this method only syncs the peak cache to the current level;
            // the attack and release coefficients are set by their property callbacks.
            this.m_peakCacheDb = this.m_signalLevelDb;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Rebuilds the image based on the current Leg Num.
        /// </summary>
        private void RebuildImage()
        {
            // Any LegNum outside the list, or a null slot, collapses the bar rather than throwing,
            // and the old meter entries stay assigned.
            if (this.LegNum >= 0 && this.LegNum < this.SourceInfoList.Count && this.SourceInfoList[this.LegNum] != null)
            {
                this.SignalMeterEntry = this.SourceInfoList[this.LegNum].MeterEntry;
                this.PeakHoldMeterEntry = this.SourceInfoList[this.LegNum].DspPeakMeterEntry;
                this.Label = this.SourceInfoList[this.LegNum].Label;

                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Label = string.Empty;

                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Updates the current display.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible && !DesignerProperties.GetIsInDesignMode(this))
            {
                // The bar starts from the floor each time it becomes visible, so a stale level is
                // not shown.
                this.m_signalLevelDb = MinDisplayDbVal;
                this.m_ticksPerSecond = Stopwatch.GetTimestamp();

                this.UpdateDisplay();

                if (s_refreshTimer != null)
                {
                    // Every show adds one handler and every hide removes one; the handlers are
                    // instance methods, so a bar that stays subscribed is kept alive by the static
                    // timer.
                    s_refreshTimer.Tick += this.s_refreshTimer_Tick;
                }

                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick += this.s_refreshMeterReadingTimer_Tick;
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= this.s_refreshTimer_Tick;
                }

                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick -= this.s_refreshMeterReadingTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Called on a display refresh tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // When the bar is not visible, both targets stay at the floor so the bar decays toward
            // empty.
            double desiredSignalLevelDb = MinDisplayDbVal;
            double desiredPeakLevelDb = MinDisplayDbVal;

            if (this.IsVisible)
            {
                double signalLevel = EditorSerializerRegistryTree.JoinAspect(this.SignalMeterEntry);
                if (double.IsNaN(signalLevel))
                {
                    desiredSignalLevelDb = MinDisplayDbVal;
                }
                else
                {
                    // The Bargraph type treats the reading as amplitude (20·log10) and other types
                    // treat it as power (10·log10). Clamping to MaxSignalLevel caps the result at
                    // 200 dB or 100 dB, and a reading of 0 gives −∞, which the clamp below lifts
                    // to −120.
                    desiredSignalLevelDb = this.MeterType == PhaseScopeMeterType.Bargraph
                                              ? 20.0 * Math.Log10(Math.Min(MaxSignalLevel, signalLevel))
                                              : 10.0 * Math.Log10(Math.Min(MaxSignalLevel, signalLevel));
                }

                double peakLevel = EditorSerializerRegistryTree.JoinAspect(this.PeakHoldMeterEntry);
                if (double.IsNaN(peakLevel))
                {
                    desiredPeakLevelDb = MinDisplayDbVal;
                }
                else
                {
                    // Unlike the signal path, the peak reading is not capped before the log; the
                    // Min with MaxDisplayDbVal below bounds it.
                    desiredPeakLevelDb = this.MeterType == PhaseScopeMeterType.Bargraph
                                              ? 20.0 * Math.Log10(peakLevel)
                                              : 10.0 * Math.Log10(peakLevel);
                }
            }

            if (this.MeterType == PhaseScopeMeterType.Quasipeak)
            {
                // Quasipeak follows its target at once with no ballistics.
                this.m_signalLevelDb = desiredSignalLevelDb;
            }
            else
            {
                long currentTimestamp = Stopwatch.GetTimestamp();
                // Despite its name, m_ticksPerSecond holds the previous tick's timestamp. Elapsed
                // seconds = tick delta / Stopwatch.Frequency, so a step of 500,000 ticks at 10 MHz
                // gives 0.05 s.
                double timeElapsedSeconds = (double)(currentTimestamp - this.m_ticksPerSecond) / Stopwatch.Frequency;
                this.m_ticksPerSecond = currentTimestamp;

                // Equal levels count as attack, so a steady signal yields a zero step either way.
                bool attack = desiredSignalLevelDb >= this.m_signalLevelDb;
                double ballisticsSpeedModifier = FunctionServiceRegistryTree.ListMemory(
                    attack,
                    this.m_signalLevelDb,
                    MeterDisplayType.PhaseScope,
                    this.m_attack,
                    this.m_release);

                // Turns the rate into a per-tick step, so the speed does not depend on timer
                // jitter.
                ballisticsSpeedModifier *= timeElapsedSeconds;
                // The step is limited to the remaining distance so the level never overshoots the
                // target. For example, at −40 dB with a −30 dB target and a 15 dB step, it moves
                // only 10 dB.
                ballisticsSpeedModifier =
                    attack ? Math.Min(ballisticsSpeedModifier, desiredSignalLevelDb - this.m_signalLevelDb) : Math.Max(ballisticsSpeedModifier, desiredSignalLevelDb - this.m_signalLevelDb);

                this.m_signalLevelDb += ballisticsSpeedModifier;
            }

            // Clamped to the display range of −120 to 0 dB, which also turns −∞ and NaN-derived
            // values into the floor.
            this.m_signalLevelDb = Math.Max(MinDisplayDbVal, this.m_signalLevelDb);
            this.m_signalLevelDb = Math.Min(MaxDisplayDbVal, this.m_signalLevelDb);

            // The peak marker never sits below the bar; it takes the larger of the DSP peak and
            // the displayed level, capped at 0 dB.
            this.m_peakCacheDb = Math.Max(desiredPeakLevelDb, this.m_signalLevelDb);
            this.m_peakCacheDb = Math.Min(MaxDisplayDbVal, this.m_peakCacheDb);

            this.UpdateDisplay();
        }

        /// <summary>
        /// Called on a display refresh tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void s_refreshMeterReadingTimer_Tick(object sender, EventArgs e)
        {
            // A level exactly at the floor is shown as −∞ rather than −120.
            this.MeterReading = this.m_signalLevelDb.Equals(MinDisplayDbVal) ? double.NegativeInfinity : this.m_signalLevelDb;

            // Below the reference the reading is hidden; from the reference up to 0 dB it uses
            // ReferenceColour; at 0 dB or above it shows Red. If ReferenceDb is 0 or higher, the
            // middle band is empty.
            if (this.m_signalLevelDb < this.ReferenceDb)
            {
                this.MeterReadingColour = LedColourType.Invisible;
            }
            else if (this.m_signalLevelDb < 0.0)
            {
                this.MeterReadingColour = this.ReferenceColour;
            }
            else
            {
                this.MeterReadingColour = LedColourType.Red;
            }
        }

        /// <summary>
        /// Updates the signal plot and the peak hold indicator.
        /// </summary>
        private void UpdateDisplay()
        {
            this.UpdatePlotMaskProportion();
            this.UpdatePeakHold();
        }

        /// <summary>
        /// Updates all display properties relating to the calibration.
        /// </summary>
        private void ResetState()
        {
            this.m_signalLevelDb = MinDisplayDbVal;

            this.m_ticksPerSecond = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Updates the <see cref="PlotMaskProportionProperty"/> depending on the current modulation value.
        /// </summary>
        private void UpdatePlotMaskProportion()
        {
            // The mask covers the unlit part, so it is the complement of the level's scaled
            // proportion.
            this.PlotMaskProportion = 1.0 - FunctionServiceRegistryTree.SplitStub(this.m_signalLevelDb, MeterDisplayType.PhaseScope);
        }

        /// <summary>
        /// Updates the <see cref="PeakHoldLevelProportionProperty"/> from the cached peak level.
        /// </summary>
        private void UpdatePeakHold()
        {
            // With peak hold off, the marker proportion is held at 0 and the peak colour is not
            // updated.
            if (this.PeakHoldVisibility != Visibility.Visible)
            {
                this.PeakHoldLevelProportion = 0.0;
                return;
            }

            this.PeakHoldLevelProportion = FunctionServiceRegistryTree.SplitStub(this.m_peakCacheDb, MeterDisplayType.PhaseScope);
            this.UpdateReferenceColour();
        }

        /// <summary>
        /// Updates the <see cref="PeakColourProperty"/> depending on whether the peak exceeds the reference level.
        /// </summary>
        private void UpdateReferenceColour()
        {
            // Strictly greater: a peak exactly at the reference stays Green.
            this.PeakColour = this.m_peakCacheDb > this.ReferenceDb ? this.ReferenceColour : LedColourType.Green;
        }

        /// <summary>
        /// Updates the <see cref="UpperFillProportionProperty"/> argument that defines the proportion of the upper fill.
        /// </summary>
        private void UpdateUpperFillProportion()
        {
            // The upper fill covers the part of the scale above the reference level.
            this.UpperFillProportion = 1.0 - FunctionServiceRegistryTree.SplitStub(this.ReferenceDb, MeterDisplayType.PhaseScope);
        }
        #endregion
    }

    /// <summary>
    /// Data binding wrapper class between <see cref="PhaseScopeSignalMeterBar"/> and its visual tree.
    /// </summary>
    public class PhaseScopeSignalMeterBarConverter : IMultiValueConverter
    {
        #region Singleton Implementation
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static readonly PhaseScopeSignalMeterBarConverter s_instance = new PhaseScopeSignalMeterBarConverter();

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static PhaseScopeSignalMeterBarConverter Instance
        {
            get
            {
                return s_instance;
            }
        }
        #endregion

        #region IMultiValueConverter Interface
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="values">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A dynamically generated object.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null array throws; any other shape that doesn't match falls through to a default
            // result instead of throwing.
            if (ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }

            string option = parameter as string;

            // Clamps the first value to 0–1 and scales the second by it, giving a height. For
            // example, 0.25 with 200 gives 50. Unmatched input returns an unset value.
            if (option == "FillHeight")
            {
                if (values.Length == 2 && values[0] is double && values[1] is double)
                {
                    double first = (double)values[0];
                    double second = (double)values[1];

                    if (first < 0.0)
                    {
                        return 0.0;
                    }

                    if (first > 1.0)
                    {
                        return second;
                    }

                    return second * first;
                }
            }
            else if (option == "PeakMargin")
            {
                // Same scaling, but it returns a bottom margin one unit less, so 0.25 with 200
                // gives a bottom of 49. A negative proportion or a bad input gives a zero margin.
                if (values.Length == 2 && values[0] is double && values[1] is double)
                {
                    double first = (double)values[0];
                    double second = (double)values[1];

                    if (first < 0.0)
                    {
                        return new Thickness(0.0);
                    }

                    if (first > 1.0)
                    {
                        return new Thickness(0.0, 0.0, 0.0, second - 1);
                    }

                    return new Thickness(0.0, 0.0, 0.0, (second * first) - 1);
                }

                return new Thickness(0.0);
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The types of the binding target properties.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Will throw a <see cref="NotSupportedException"/>.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
