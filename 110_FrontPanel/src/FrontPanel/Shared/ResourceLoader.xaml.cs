using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;



namespace FrontPanel.Shared
{
    /// <summary>
    /// Represents the widget which displays level information in the phase scope meter bar.
    /// </summary>
    public partial class ResourceLoader : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceLoader"/> control.
        /// </summary>
        public ResourceLoader()
        {   
            // Visibility drives timer subscription, so every instance hooks this before it can
            // become visible.
            this.InitializeComponent();
            this.IsVisibleChanged += OnVisibilityChanged;

            // The timers are static and shared by every meter bar, so only the first instance
            // creates them; later instances just subscribe their own Tick handlers.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSlots.EmulatorContextServerLayout.firstLockAndsyncObjectCache),
                    IsEnabled = true
                };
            }

            if (s_refreshMeterReadingTimer == null)
            {
                // The reading timer runs MeterReadingUpdateFactor times slower than the display
                // timer, so the numeric reading changes at a quarter of the bar's rate.
                s_refreshMeterReadingTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterSlots.EmulatorContextServerLayout.firstLockAndsyncObjectCache * MeterReadingUpdateFactor),
                    IsEnabled = true
                };
            }
        }

        #endregion Constructors

        #region Internal Properties
        /// <summary>
        /// Gets or sets the leg number whose display data are to be shown in this control.
        /// </summary>
        public int LegNum { get; set; }

        /// <summary>
        /// Gets or sets the meter id to which this control is bound.
        /// </summary>
        private MeterEntry SignalMeterEntry { get; set; }

        /// <summary>
        /// Gets or sets the peak hold meter id to which this control is bound.
        /// </summary>
        private MeterEntry PeakHoldMeterEntry { get; set; }

        #endregion Internal Properties

        #region Data Members

        /// <summary>
        /// Upper clamp on raw signal data before the logarithm; 20 * log10(1e10) is 200 dB, which
        /// the later clamp to MaxDisplayDbVal cuts to 0.
        /// </summary>
        private const double MaxSignalLevel = 10000000000.0;
        private const double MeterReadingUpdateFactor = 4;
        /// <summary>
        /// Passed to every scale and ballistics call so the bar, peak line and reference fill share
        /// one mapping.
        /// </summary>
        private const MeterDisplayType DisplayType = MeterDisplayType.NoMeterDisplayType;
        /// <summary>
        /// The display range is -120 dB to 0 dB; readings are clamped into it on every display
        /// tick.
        /// </summary>
        private const double MinDisplayDbVal = -120;
        private const double MaxDisplayDbVal = 0;

        /// <summary>
        /// Refreshes the meter display period when this control is visible.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        /// <summary>
        /// Refreshes the meter reading when this control is visible.
        /// </summary>
        private static DispatcherTimer s_refreshMeterReadingTimer;

        /// <summary>
        /// Both levels start at the floor so a new bar shows empty until data arrives.
        /// </summary>
        private double m_currentUpdatedSignalData = MinDisplayDbVal;
        private double m_currentUpdatedPeakData = MinDisplayDbVal;
        /// <summary>
        /// Zero until CopyEmulator or the first ballistics tick sets it, so the first deltaTime may
        /// span a long interval; the step clamp in the tick keeps the level from overshooting the
        /// target.
        /// </summary>
        private long m_startTicks;

        /// <summary>
        /// Default ballistics: attack 10 and release 500 before any Attack or Release value is
        /// bound.
        /// </summary>
        private double m_attackFactor =
            MeterSlots.EmulatorContextServerLayout.DisableQueue(10.0, true);

        private double m_releaseFactor =
            MeterSlots.EmulatorContextServerLayout.DisableQueue(500.0, false);

        #endregion Data Members

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="SourceInfoList"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceInfoListProperty =
          DependencyProperty.Register(
                "SourceInfoList",
                typeof(List<MeterPrepareEventArgs.DspPeakSourceInfo>),
                typeof(ResourceLoader),
                new PropertyMetadata(OnSourceInfoListChanged));

        /// <summary>
        /// Identifies the <see cref="Attack"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AttackProperty =
            DependencyProperty.Register(
                "Attack",
                typeof(double),
                typeof(ResourceLoader),
                new PropertyMetadata(OnAttackChanged));

        /// <summary>
        /// Identifies the <see cref="Release"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReleaseProperty =
            DependencyProperty.Register(
                "Release",
                typeof(double),
                typeof(ResourceLoader),
                new PropertyMetadata(OnReleaseChanged));

        /// <summary>
        /// Identifies the <see cref="MeterType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MeterTypeProperty =
            DependencyProperty.Register(
                "MeterType",
                typeof(PhaseScopeMeterType),
                typeof(ResourceLoader),
                new PropertyMetadata(PhaseScopeMeterType.VuType, OnMeterTypeChanged));

        /// <summary>
        /// Identifies the <see cref="PeakHoldTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldTimeProperty =
            DependencyProperty.Register(
                "PeakHoldTime",
                typeof(PhaseScopePeakHoldTime),
                typeof(ResourceLoader),
                new PropertyMetadata(PhaseScopePeakHoldTime.Peak_1Sec, OnPeakHoldTimeChanged));

        /// <summary>
        /// Identifies the <see cref="MeterReading"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MeterReadingProperty =
             DependencyProperty.Register(
                "MeterReading",
                typeof(double),
                typeof(ResourceLoader),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="MeterReadingColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MeterReadingColourProperty =
             DependencyProperty.Register(
                "MeterReadingColour",
                typeof(LedColourType),
                typeof(ResourceLoader),
                new PropertyMetadata(LedColourType.Off));

        /// <summary>
        /// Identifies the <see cref="ReferenceColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReferenceColourProperty =
             DependencyProperty.Register(
                "ReferenceColour",
                typeof(LedColourType),
                typeof(ResourceLoader),
                new PropertyMetadata(LedColourType.Red));

        /// <summary>
        /// Identifies the <see cref="ReferenceDb"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReferenceDbProperty =
            DependencyProperty.Register(
               "ReferenceDb",
               typeof(double),
               typeof(ResourceLoader),
               new PropertyMetadata(OnReferenceDbChanged));

        /// <summary>
        /// Identifies the <see cref="PeakColour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakColourProperty =
             DependencyProperty.Register(
                "PeakColour",
                typeof(LedColourType),
                typeof(ResourceLoader),
                new PropertyMetadata(LedColourType.Green));

        /// <summary>
        /// Identifies the <see cref="Label"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                "Label",
                typeof(string),
                typeof(ResourceLoader),
                new PropertyMetadata(String.Empty));

        /// <summary>
        /// Identifies the <see cref="PhaseScopeMeterBarLabelTextStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PhaseScopeMeterBarLabelTextStyleProperty =
            DependencyProperty.Register(
                    "PhaseScopeMeterBarLabelTextStyle",
                    typeof(Style),
                    typeof(ResourceLoader),
                    new PropertyMetadata(null));


        /// <summary>
        /// Identifies the <see cref="PeakHoldVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
                    "PeakHoldVisibility",
                    typeof(Visibility),
                    typeof(ResourceLoader),
                    new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the <see cref="PeakHoldLevelProportion"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PeakHoldLevelProportionProperty =
            DependencyProperty.Register(
                    "PeakHoldLevelProportion",
                    typeof(double),
                    typeof(ResourceLoader),
                    new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="PlotMaskProportion"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlotMaskProportionProperty =
            DependencyProperty.Register(
                    "PlotMaskProportion",
                    typeof(double),
                    typeof(ResourceLoader),
                    new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="UpperFillProportion"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UpperFillProportionProperty =
            DependencyProperty.Register(
                    "UpperFillProportion",
                    typeof(double),
                    typeof(ResourceLoader),
                    new PropertyMetadata(0.0));

        /// <summary>
        /// Identifies the <see cref="PhaseScopeSignalMeterBarBorderStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PhaseScopeSignalMeterBarBorderStyleProperty =
            DependencyProperty.Register(
                    "PhaseScopeSignalMeterBarBorderStyle",
                    typeof(Style),
                    typeof(ResourceLoader),
                    new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the source information list.<see cref="SourceInfoList"/> dependency property.
        /// </summary>
        public List<MeterPrepareEventArgs.DspPeakSourceInfo> SourceInfoList
        {
            get { return (List<MeterPrepareEventArgs.DspPeakSourceInfo>)GetValue(SourceInfoListProperty); }
            set { SetValue(SourceInfoListProperty, value); }
        }

        /// <summary>
        /// Invoked by system when the <see cref="SourceInfoList"/> property changes.
        /// </summary>
        private static void OnSourceInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so the sender must be cast back to this control.
            ResourceLoader control = source as ResourceLoader;
            if (control == null)
            {
                return;
            }

            // A null list leaves the previous entries, label and levels untouched.
            if (control.SourceInfoList == null)
            {
                return;
            }

            // Order matters: entries and label are rebound first, then the level and time base are
            // reset, then the peak is set to the reset level.
            control.CleanAddin();
            control.CopyEmulator();
            control.UpdateDisk();
        }

        /// <summary>
        /// Gets or sets the attack factor.<see cref="Attack"/> dependency property.
        /// </summary>
        public double Attack
        {
            get { return (double)GetValue(AttackProperty); }
            set { SetValue(AttackProperty, value); }
        }

        /// <summary>
        /// Invoked by system when the <see cref="Attack"/> property changes.
        /// </summary>
        private static void OnAttackChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ResourceLoader control = source as ResourceLoader;
            if (control == null || !(e.NewValue is double))
            {
                return;
            }

            // Only the converted factor is stored; the tick reads m_attackFactor, never Attack
            // itself.
            control.m_attackFactor = MeterSlots.EmulatorContextServerLayout.DisableQueue((double)e.NewValue, true);
        }

        /// <summary>
        /// Gets or sets the release factor.<see cref="Release"/> dependency property.
        /// </summary>
        public double Release
        {
            get { return (double)GetValue(ReleaseProperty); }
            set { SetValue(ReleaseProperty, value); }
        }

        /// <summary>
        /// Invoked by system when the <see cref="Release"/> property changes.
        /// </summary>
        private static void OnReleaseChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ResourceLoader control = source as ResourceLoader;
            if (control == null || !(e.NewValue is double))
            {
                return;
            }

            control.m_releaseFactor = MeterSlots.EmulatorContextServerLayout.DisableQueue((double)e.NewValue, false);
        }

        /// <summary>
        /// Gets or sets the meter type of this signal meter bar.<see cref="MeterType"/> dependency property.
        /// </summary>
        public PhaseScopeMeterType MeterType
        {
            get { return (PhaseScopeMeterType)GetValue(MeterTypeProperty); }
            set { SetValue(MeterTypeProperty, value); }
        }

        /// <summary>
        /// Invoked by system when the <see cref="MeterType"/> property changes.
        /// </summary>
        private static void OnMeterTypeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ResourceLoader control = source as ResourceLoader;
            if (control == null || !(e.NewValue is PhaseScopeMeterType))
            {
                return;
            }

            // A new meter type changes the dB formula, so both levels restart from the floor
            // instead of easing across the scale.
            control.CopyEmulator();
            control.UpdateDisk();
        }

        /// <summary>
        /// Gets or sets the peak holding time of this signal meter bar.<see cref="PeakHoldTime"/> dependency property.
        /// </summary>
        public PhaseScopePeakHoldTime PeakHoldTime
        {
            get { return (PhaseScopePeakHoldTime)GetValue(PeakHoldTimeProperty); }
            set { SetValue(PeakHoldTimeProperty, value); }
        }

        /// <summary>
        /// Invoked by system when <see cref="PeakHoldTime"/> property changes.
        /// </summary>
        private static void OnPeakHoldTimeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ResourceLoader control = source as ResourceLoader;
            if (control == null)
            {
                return;
            }

            // Infinity hold hides the peak line; CheckMenuItem then forces its proportion to 0.
            control.PeakHoldVisibility = control.PeakHoldTime == PhaseScopePeakHoldTime.Infinity ?
                                            Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Gets or sets the current signal meter reading shown by this control.<see cref="MeterReading"/> dependency property.
        /// </summary>
        public double MeterReading
        {
            get { return (double)GetValue(MeterReadingProperty); }
            set { SetValue(MeterReadingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current signal meter reading colour.<see cref="MeterReadingColour"/> dependency property.
        /// </summary>
        public LedColourType MeterReadingColour
        {
            get { return (LedColourType)GetValue(MeterReadingColourProperty); }
            set { SetValue(MeterReadingColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current reference meter colour.<see cref="ReferenceColour"/> dependency property.
        /// </summary>
        public LedColourType ReferenceColour
        {
            get { return (LedColourType)GetValue(ReferenceColourProperty); }
            set { SetValue(ReferenceColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets the reference meter level in dB.<see cref="ReferenceDb"/> dependency property.
        /// </summary>
        public double ReferenceDb
        {
            get { return (double)GetValue(ReferenceDbProperty); }
            set { SetValue(ReferenceDbProperty, value); }
        }

        /// <summary>
        /// Invoked by system when reference meter level changes.
        /// </summary>
        private static void OnReferenceDbChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ResourceLoader control = source as ResourceLoader;
            if (control == null)
            {
                return;
            }

            // The reference fill and the peak colour both depend on ReferenceDb, so both refresh
            // at once.
            control.ShowXmlFile();
            control.NavigateDialog();
        }

        /// <summary>
        /// Gets or sets the current peak meter colour.<see cref="PeakColour"/> dependency property.
        /// </summary>
        public LedColourType PeakColour
        {
            get { return (LedColourType)GetValue(PeakColourProperty); }
            set { SetValue(PeakColourProperty, value); }
        }

        /// <summary>
        /// Gets or sets the corresponding meter label.<see cref="Label"/> dependency property.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for phase scope meter bar label.<see cref="PhaseScopeMeterBarLabelTextStyle"/> dependency property.
        /// </summary>
        public Style PhaseScopeMeterBarLabelTextStyle
        {
            get { return (Style)GetValue(PhaseScopeMeterBarLabelTextStyleProperty); }
            set { SetValue(PhaseScopeMeterBarLabelTextStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to show the peak holding line.<see cref="PeakHoldVisibility"/> dependency property.
        /// </summary>
        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position proportion of the peak holding line.<see cref="PeakHoldLevelProportion"/> dependency property.
        /// </summary>
        public double PeakHoldLevelProportion

        {
            get { return (double)GetValue(PeakHoldLevelProportionProperty); }
            set { SetValue(PeakHoldLevelProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the plot mask proportion.<see cref="PlotMaskProportion"/> dependency property.
        /// </summary>
        public double PlotMaskProportion
        {
            get { return (double)GetValue(PlotMaskProportionProperty); }
            set { SetValue(PlotMaskProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the upper fill proportion.<see cref="UpperFillProportion"/> dependency property.
        /// </summary>
        public double UpperFillProportion
        {
            get { return (double)GetValue(UpperFillProportionProperty); }
            set { SetValue(UpperFillProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the  metre bar border style.<see cref="PhaseScopeSignalMeterBarBorderStyle"/> dependency property.
        /// </summary>
        public Style PhaseScopeSignalMeterBarBorderStyle
        {
            get { return (Style)GetValue(PhaseScopeSignalMeterBarBorderStyleProperty); }
            set { SetValue(PhaseScopeSignalMeterBarBorderStyleProperty, value); }
        }

        #endregion Dependency Properties

        #region Private Methods

        /// <summary>
        /// Updates meter id and title based on the SourceInfoList data.
        /// </summary>
        private void CleanAddin()
        {
            // An out-of-range or null leg hides the whole control; its timer handlers are removed
            // through OnVisibilityChanged.
            if (LegNum >= 0 && LegNum < SourceInfoList.Count && SourceInfoList[LegNum] != null)
            {
                SignalMeterEntry = SourceInfoList[LegNum].MeterEntry;
                PeakHoldMeterEntry = SourceInfoList[LegNum].DspPeakMeterEntry;
                Label = SourceInfoList[LegNum].Label;
                Visibility = Visibility.Visible;
            }
            else
            {
                Label = string.Empty;
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This is called when the visibility changes for this control.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Design mode is excluded so the designer never subscribes to live meter timers.
            if (this.IsVisible &&
                !DesignerProperties.GetIsInDesignMode(this))
            {
                // Coming back into view restarts the bar from the floor; the peak level is kept.
                m_currentUpdatedSignalData = MinDisplayDbVal;
                m_startTicks = Stopwatch.GetTimestamp();

                AttachNode();

                if (s_refreshTimer != null)
                {
                    // Handlers are added only on becoming visible and removed on hiding, so each
                    // instance stays subscribed at most once while visible.
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }


                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick += s_refreshMeterReadingTimer_Tick;
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                }

                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick -= s_refreshMeterReadingTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Invoked by s_refreshTimer.Tick event to update the data shown in this control.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // When hidden, both targets stay at the floor, so the bar decays toward empty.
            double targetValue = MinDisplayDbVal;
            double targetPeakValue = MinDisplayDbVal;

            if (this.IsVisible)
            {
                var signalData = MeterSlots.AspectLayoutServerLayout.DeployIcon(SignalMeterEntry);
                if (Double.IsNaN(signalData))
                {
                    targetValue = MinDisplayDbVal;
                }
                else
                {
                    // VU data is read as amplitude (20·log10) and other types as power (10·log10);
                    // for example, 0.1 gives -20 dB as VU or -10 dB otherwise. Zero data gives
                    // negative infinity, which the clamp below lifts to -120.
                    targetValue = MeterType == PhaseScopeMeterType.VuType ?
                                  20 * Math.Log10(Math.Min(MaxSignalLevel, signalData)) :
                                  10 * Math.Log10(Math.Min(MaxSignalLevel, signalData));
                }

                var peakData = MeterSlots.AspectLayoutServerLayout.DeployIcon(PeakHoldMeterEntry);
                if (Double.IsNaN(peakData))
                {
                    targetPeakValue = MinDisplayDbVal;
                }
                else
                {
                    // Peak data has no MaxSignalLevel cap; the Min against MaxDisplayDbVal below
                    // limits it instead.
                    targetPeakValue = MeterType == PhaseScopeMeterType.VuType ? 20 * Math.Log10(peakData) : 10 * Math.Log10(peakData);
                }
            }

            // For peak type meter, set the level to target value immediately.
            if (MeterType == PhaseScopeMeterType.PeakType)
            {
                m_currentUpdatedSignalData = targetValue;
            }
            else
            {
                // calculate the index value for each frame.
                long currentTicks = Stopwatch.GetTimestamp();
                // Elapsed seconds since the last tick, so the rate is per second regardless of
                // timer jitter.
                double deltaTime =
                    (double)(currentTicks - m_startTicks) / Stopwatch.Frequency;
                m_startTicks = currentTicks;

                bool isIncrease = (targetValue >= m_currentUpdatedSignalData);

                // Per-second rate chosen by direction: attack when rising, release when falling.
                double deltaResult = MeterSlots.ImageScopeServerLayout.CloseFunction(isIncrease, m_currentUpdatedSignalData, DisplayType, m_attackFactor, m_releaseFactor);

                // For example, a rate of -50 dB/s over a 0.02 s tick moves the level -1 dB.
                deltaResult *= deltaTime;

                // protect against the floating point precision around zero
                deltaResult = isIncrease ? Math.Min(deltaResult, targetValue - m_currentUpdatedSignalData) :
                                            Math.Max(deltaResult, targetValue - m_currentUpdatedSignalData);

                // The step is clamped to the remaining distance, so the level never crosses the
                // target.
                m_currentUpdatedSignalData += deltaResult;
            }

            // Clamp to the -120 to 0 dB display range after either the immediate or the eased
            // update.
            m_currentUpdatedSignalData = Math.Max(MinDisplayDbVal, m_currentUpdatedSignalData);
            m_currentUpdatedSignalData = Math.Min(MaxDisplayDbVal, m_currentUpdatedSignalData);

            // The peak is never drawn below the current signal level.
            m_currentUpdatedPeakData = Math.Max(targetPeakValue, m_currentUpdatedSignalData);
            m_currentUpdatedPeakData = Math.Min(MaxDisplayDbVal, m_currentUpdatedPeakData);

            AttachNode();
        }




        /// <summary>
        /// shows the current value at a slower rate
        /// </summary>
        private void s_refreshMeterReadingTimer_Tick(object sender, EventArgs e)
        {
            // The floor value is reported as negative infinity so the reading shows silence rather
            // than -120.
            MeterReading = m_currentUpdatedSignalData.Equals(MinDisplayDbVal) ?
                           double.NegativeInfinity : m_currentUpdatedSignalData;

            // Below the reference the reading is unlit; from the reference up to below 0 dB it
            // uses ReferenceColour; at 0 dB, the clamped maximum, it is Amber.
            if (m_currentUpdatedSignalData < ReferenceDb)
            {
                MeterReadingColour = LedColourType.Off;
            }
            else
                if (m_currentUpdatedSignalData < MaxDisplayDbVal)
                {
                    MeterReadingColour = ReferenceColour;
                }
                else
                {
                    MeterReadingColour = LedColourType.Amber;
                }
        }

        /// <summary>
        /// Updates the meter level and the peak holding line.
        /// </summary>
        private void AttachNode()
        {
            InsertSymbol();
            CheckMenuItem();
        }

        /// <summary>
        /// Calculates the plot mask proportion for the current signal level.
        /// </summary>
        private void InsertSymbol()
        {
            // The mask covers the unlit part, so it is the complement of the level proportion.
            PlotMaskProportion =
                1 - MeterSlots.ImageScopeServerLayout.ExitPlugin(m_currentUpdatedSignalData, DisplayType);
        }

        /// <summary>
        /// Updates the <see cref="PeakHoldLevelProportion"/> when the PeakHoldLevel is changed.
        /// </summary>
        private void CheckMenuItem()
        {
            if (PeakHoldVisibility != Visibility.Visible)
            {
                PeakHoldLevelProportion = 0;
                return;
            }

            PeakHoldLevelProportion =
                MeterSlots.ImageScopeServerLayout.ExitPlugin(m_currentUpdatedPeakData, DisplayType);

            NavigateDialog();
        }

        /// <summary>
        /// Updates the <see cref="PeakColour"/>.
        /// </summary>
        private void NavigateDialog()
        {
            // At or below the reference the peak shows green.
            PeakColour = m_currentUpdatedPeakData > ReferenceDb ? ReferenceColour : LedColourType.Green;
        }

        /// <summary>
        /// Resets the signal level and the time base.
        /// </summary>
        private void CopyEmulator()
        {
            m_currentUpdatedSignalData = MinDisplayDbVal;
            m_startTicks = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Resets the peak level to the current signal level.
        /// </summary>
        public void UpdateDisk()
        {
            // Public so callers can clear the held peak down to the current level.
            m_currentUpdatedPeakData = m_currentUpdatedSignalData;
        }

        private void ShowXmlFile()
        {
            // The fill above the reference is 1 minus the reference's scale position.
            UpperFillProportion = 1 - MeterSlots.ImageScopeServerLayout.ExitPlugin(ReferenceDb, DisplayType);
        }

        #endregion Private Methods

    }
}
