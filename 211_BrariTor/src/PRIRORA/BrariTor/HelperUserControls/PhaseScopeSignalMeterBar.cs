/*
 * Drives one bar of a phase-scope level meter. Two static dispatcher timers, shared by every
 * instance, poll DSP meter slots and publish the results as dependency properties for the UI to
 * bind to. When SourceInfoList changes, the entry at index LegNum supplies the signal and
 * peak-hold meter entries and the label, and an out-of-range or null entry hides the bar. While
 * the bar is visible, its handlers are attached to both timers. The fast tick converts raw
 * readings to dB, smooths them with attack and release, clips them to -120..0 dB and refreshes the
 * proportions. The slower tick publishes the numeric reading and its colour.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.ComponentModel;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public class PhaseScopeSignalMeterBar : UserControl
    {
        #region Constants
        /// <summary>
        /// Upper bound on a raw signal reading before the log, so the signal dB never exceeds 200
        /// (20·log10) or 100 (10·log10); the 0 dB display clip applies after that anyway.
        /// </summary>
        private const double MaxSignalLevel = 1e10;
        /// <summary>
        /// Multiplier on the fast timer interval for the reading and colour timer, so the numeric
        /// readout refreshes four times less often than the bar.
        /// </summary>
        private const double MeterReadingUpdateFactor = 4.0;
        private const MeterDisplayType DisplayType = MeterDisplayType.PhaseScopeChart;
        /// <summary>
        /// Display floor; a sample exactly at this value is reported as negative infinity by the
        /// reading tick.
        /// </summary>
        private const double MinDisplayDbVal = -120.0;
        private const double MaxDisplayDbVal = 0.0;
        #endregion


        #region Private static fields
        /// <summary>
        /// Static, so the first bar constructed creates one pair of timers that ticks every
        /// subscribed instance; both run from creation onward whether or not any bar is subscribed.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        private static DispatcherTimer s_refreshMeterReadingTimer;
        #endregion


        #region Private fields

        /// <summary>
        /// Stopwatch timestamp of the previous smoothing step; the time elapsed since it scales the
        /// attack or release adjustment.
        /// </summary>
        private long m_timestampTicks;
        /// <summary>
        /// Smoothed signal level in dB, kept within MinDisplayDbVal..MaxDisplayDbVal after each
        /// fast tick.
        /// </summary>
        private double m_sampleDbVale = MinDisplayDbVal;
        /// <summary>
        /// Index into SourceInfoList, read only when SourceInfoList changes, so it must be set
        /// before the list for the right entry to attach.
        /// </summary>
        private int m_legNum;
        private MeterEntry m_signalMeterEntry;
        private MeterEntry m_peakHoldMeterEntry;
        /// <summary>
        /// Peak-hold marker level in dB, recomputed every fast tick as the larger of the DSP
        /// peak-hold reading and the smoothed sample.
        /// </summary>
        private double m_peakDbValue = MinDisplayDbVal;
        /// <summary>
        /// Initial attack and release speeds, used until Attack or Release change; the dependency
        /// properties themselves default to 0, so reading Attack before it is set does not return
        /// 10.
        /// </summary>
        private double m_attackSpeed = MeterConversion.LinearResponseSpeedToPhaseScopeSpeed(10.0, true);
        private double m_releaseSpeed = MeterConversion.LinearResponseSpeedToPhaseScopeSpeed(500.0, false);
        #endregion

        public PhaseScopeSignalMeterBar()
        {
            // Timer handlers are attached and detached only through visibility changes, so a bar
            // that never becomes visible never polls.
            this.IsVisibleChanged += this.OnVisibilityChanged;

            if (s_refreshTimer == null)
            {
                // A DispatcherTimer belongs to the dispatcher of the thread that constructs it, so
                // the shared ticks run on the thread that built the first bar.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterTimer._fastTimerIntervalMs),
                    IsEnabled = true
                };
            }

            if (s_refreshMeterReadingTimer == null)
            {
                s_refreshMeterReadingTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(MeterTimer._fastTimerIntervalMs * MeterReadingUpdateFactor),
                    IsEnabled = true
                };
            }
        }

        #region File dependency properties

        public static readonly DependencyProperty SourceInfoListProperty =
            DependencyProperty.Register("SourceInfoList", 
                                        typeof(List<MeterPrepareEventArgs.DspPeakSourceInfo>), 
                                        typeof(PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(OnSourceInfoListChanged));

        public static readonly DependencyProperty AttackProperty = DependencyProperty.Register("Attack", typeof(double), typeof(PhaseScopeSignalMeterBar), new PropertyMetadata(OnAttackChanged));

        public static readonly DependencyProperty ReleaseProperty = DependencyProperty.Register("Release", typeof(double), typeof(PhaseScopeSignalMeterBar), new PropertyMetadata(OnReleaseChanged));

        /// <summary>
        /// Rms is the default; the type also picks 20·log10 for Rms against 10·log10 otherwise, and
        /// Peak turns off smoothing.
        /// </summary>
        public static readonly DependencyProperty MeterTypeProperty = DependencyProperty.Register("MeterType", typeof(PhaseScopeMeterType), typeof(PhaseScopeSignalMeterBar), new PropertyMetadata(PhaseScopeMeterType.Rms, OnMeterTypeChanged));

        /// <summary>
        /// The default Infinite keeps the marker visible; only None collapses it, through
        /// OnPeakHoldTimeChanged.
        /// </summary>
        public static readonly DependencyProperty PeakHoldTimeProperty = DependencyProperty.Register("PeakHoldTime", typeof(PhaseScopePeakHoldTime), typeof(PhaseScopeSignalMeterBar), new PropertyMetadata(PhaseScopePeakHoldTime.Infinite, OnPeakHoldTimeChanged));
        #endregion

        #region Ui dependency properties

        /// <summary>
        /// Written by the reading timer, in dB, or as negative infinity at the display floor.
        /// </summary>
        public static readonly DependencyProperty MeterReadingProperty =
            DependencyProperty.Register(
                                        "MeterReading",
                                        typeof (double), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(0.0));

        public static readonly DependencyProperty MeterReadingColourProperty =
            DependencyProperty.Register(
                                        "MeterReadingColour",
                                        typeof (LedColourType), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(LedColourType.Green));

        public static readonly DependencyProperty ReferenceColourProperty =
            DependencyProperty.Register(
                                        "ReferenceColour",
                                        typeof (LedColourType), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(LedColourType.Yellow));

        /// <summary>
        /// The metadata gives no explicit default, so ReferenceDb starts at 0.0 and its callback
        /// runs only on a change.
        /// </summary>
        public static readonly DependencyProperty ReferenceDbProperty =
            DependencyProperty.Register(
                                        "ReferenceDb",
                                        typeof (double), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(OnReferenceDbChanged));

        public static readonly DependencyProperty PeakColourProperty =
            DependencyProperty.Register(
                                        "PeakColour",
                                        typeof (LedColourType), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(LedColourType.Red));

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                                        "Label", 
                                        typeof (string), 
                                        typeof (PhaseScopeSignalMeterBar),
                                        new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register(
                                        "PeakHoldVisibility", 
                                        typeof (Visibility), 
                                        typeof (PhaseScopeSignalMeterBar),
                                        new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Peak marker position as a display proportion; forced to 0 while the marker is not
        /// visible.
        /// </summary>
        public static readonly DependencyProperty PeakHoldLevelProportionProperty =
            DependencyProperty.Register(
                                        "PeakHoldLevelProportion",
                                        typeof (double), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(0.0));

        /// <summary>
        /// One minus the display proportion of the smoothed level, so it grows as the signal falls.
        /// </summary>
        public static readonly DependencyProperty PlotMaskProportionProperty =
            DependencyProperty.Register(
                                        "PlotMaskProportion",
                                        typeof (double), 
                                        typeof (PhaseScopeSignalMeterBar),
                                        new PropertyMetadata(0.0));

        /// <summary>
        /// One minus the display proportion of ReferenceDb, recomputed only when ReferenceDb
        /// changes.
        /// </summary>
        public static readonly DependencyProperty UpperFillProportionProperty =
            DependencyProperty.Register(
                                        "UpperFillProportion",
                                        typeof (double), 
                                        typeof (PhaseScopeSignalMeterBar), 
                                        new PropertyMetadata(0.0));
        #endregion



        // * Initialisation settable properties *

        public int LegNum
        {
            get { return m_legNum; }
            set { m_legNum = value; }
        }

        private MeterEntry SignalMeterEntry
        {
            get { return m_signalMeterEntry; }
            set { m_signalMeterEntry = value; }
        }

        private MeterEntry PeakHoldMeterEntry
        {
            get { return m_peakHoldMeterEntry; }
            set { m_peakHoldMeterEntry = value; }
        }

        #region File dependency property handlers
        public List<MeterPrepareEventArgs.DspPeakSourceInfo> SourceInfoList
        {
            get { return (List<MeterPrepareEventArgs.DspPeakSourceInfo>)GetValue(SourceInfoListProperty); }
            set { SetValue(SourceInfoListProperty, value); }
        }

        private static void OnSourceInfoListChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null)
            {
                return;
            }

            // Attaching comes first so the resets follow the newly selected entries; the sample
            // drops to the floor and the peak is set to that sample.
            control.AttachSourceInfo();
            control.ResetSampleLevel();
            control.ResetPeakLevel();
        }

        public double Attack
        {
            get { return (double)GetValue(AttackProperty); }
            set { SetValue(AttackProperty, value); }
        }

        private static void OnAttackChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null || !(e.NewValue is double))
            {
                return;
            }

            // The conversion runs once here rather than on every tick; true marks the attack
            // direction, and the Release handler passes false.
            control.m_attackSpeed = MeterConversion.LinearResponseSpeedToPhaseScopeSpeed((double)e.NewValue, true);
        }

        public double Release
        {
            get { return (double)GetValue(ReleaseProperty); }
            set { SetValue(ReleaseProperty, value); }
        }

        private static void OnReleaseChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null || !(e.NewValue is double))
            {
                return;
            }

            control.m_releaseSpeed = MeterConversion.LinearResponseSpeedToPhaseScopeSpeed((double)e.NewValue, false);
        }

        public PhaseScopeMeterType MeterType
        {
            get { return (PhaseScopeMeterType)GetValue(MeterTypeProperty); }
            set { SetValue(MeterTypeProperty, value); }
        }

        private static void OnMeterTypeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null || !(e.NewValue is PhaseScopeMeterType))
            {
                return;
            }

            // Switching between Rms and Peak changes the dB formula, so the smoothed level
            // restarts from the floor instead of carrying a value computed the other way.
            control.ResetSampleLevel();
            control.ResetPeakLevel();
        }

        public PhaseScopePeakHoldTime PeakHoldTime
        {
            get { return (PhaseScopePeakHoldTime)GetValue(PeakHoldTimeProperty); }
            set { SetValue(PeakHoldTimeProperty, value); }
        }

        private static void OnPeakHoldTimeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null)
            {
                return;
            }

            // Only the visibility is set here; UpdatePeakHold reads it on the next view update and
            // writes 0 to the proportion while collapsed.
            control.PeakHoldVisibility = control.PeakHoldTime == PhaseScopePeakHoldTime.None ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion File dependency property handlers

        #region Ui dependency property handlers
        // Meter reading surfaced as a property becuase we need this in the UI for peak ticker selection.
        public double MeterReading
        {
            get { return (double)GetValue(MeterReadingProperty); }
            set { SetValue(MeterReadingProperty, value); }
        }

        // Meter reading colour surfaced as a property becuase we need this in the UI for peak ticker colour selection.
        public LedColourType MeterReadingColour
        {
            get { return (LedColourType)GetValue(MeterReadingColourProperty); }
            set { SetValue(MeterReadingColourProperty, value); }
        }

        public LedColourType ReferenceColour
        {
            get { return (LedColourType)GetValue(ReferenceColourProperty); }
            set { SetValue(ReferenceColourProperty, value); }
        }

        private static void OnReferenceDbChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PhaseScopeSignalMeterBar control = source as PhaseScopeSignalMeterBar;
            if (control == null)
            {
                return;
            }

            // A reference change moves the upper fill and can flip the peak colour without waiting
            // for a tick.
            control.UpdateUpperFill();
            control.UpdatePeakColour();
        }

        public double ReferenceDb
        {
            get { return (double)GetValue(ReferenceDbProperty); }
            set { SetValue(ReferenceDbProperty, value); }
        }

        public LedColourType PeakColour
        {
            get { return (LedColourType)GetValue(PeakColourProperty); }
            set { SetValue(PeakColourProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Visibility PeakHoldVisibility
        {
            get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
            set { SetValue(PeakHoldVisibilityProperty, value); }
        }

        public double PeakHoldLevelProportion
        {
            get { return (double)GetValue(PeakHoldLevelProportionProperty); }
            set { SetValue(PeakHoldLevelProportionProperty, value); }
        }

        public double PlotMaskProportion
        {
            get { return (double)GetValue(PlotMaskProportionProperty); }
            set { SetValue(PlotMaskProportionProperty, value); }
        }

        public double UpperFillProportion
        {
            get { return (double)GetValue(UpperFillProportionProperty); }
            set { SetValue(UpperFillProportionProperty, value); }
        }
        #endregion UI dependency property handlers

        private void AttachSourceInfo()
        {
            // The bounds and null checks send an empty or null list, a negative or too-large
            // LegNum, or a null entry to the hidden branch.
            if (SourceInfoList != null && LegNum >= 0 && LegNum < SourceInfoList.Count && SourceInfoList[LegNum] != null)
            {
                SignalMeterEntry = SourceInfoList[LegNum].MeterEntry;
                PeakHoldMeterEntry = SourceInfoList[LegNum].DspPeakMeterEntry;
                Label = SourceInfoList[LegNum].Label;
                // Becoming visible can raise IsVisibleChanged and so attach this bar to the timers
                // once it is actually shown.
                Visibility = Visibility.Visible;
            }
            else
            {
                Label = string.Empty;
                // Hidden rather than Collapsed keeps the bar's layout space; it also makes
                // IsVisible false, so OnVisibilityChanged detaches the timer handlers. The
                // previous meter entries stay assigned.
                Visibility = Visibility.Hidden;
            }
        }

        #region Language layer event handlers
        void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Design-mode instances never subscribe, so no DSP meters are polled in the designer.
            if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
            {
                // Restarting from the floor with a fresh timestamp keeps the first tick from
                // counting the whole hidden period as elapsed time, which would let smoothing jump
                // straight to the target.
                this.m_sampleDbVale = MinDisplayDbVal;
                this.m_timestampTicks = System.Diagnostics.Stopwatch.GetTimestamp();
                UpdateView();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }

                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick += s_refreshMeterReadingTimer_Tick;
                }
            }
            else
            {
                // Detaching releases the static timers' delegates that point at this instance,
                // which would otherwise keep it reachable and ticking.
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

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                PerformanceProbe.Begin("PhaseScopeSignalMeterBar.RefreshTimerTick");

                // Get the maximum of the DSP peak meter and the application peak calculation
                // We take the maximum because we don't want to miss small peaks that that occur between DSP updates.

                double value = MinDisplayDbVal;
                // Both start at the floor, so a tick while not visible leaves them at -120.
                double maxPeakDbValue = MinDisplayDbVal;

                // 1st: The DSP peak meter value
                if (IsVisible)
                {
                    MeterEntry signalMeterEntry = SignalMeterEntry;
                    // The entry's MeterNum and MeterType pick the DSP slot, and a NaN reading is
                    // treated as silence.
                    double rawValue = MeterSlotsAssigner.GetMeterValue(signalMeterEntry.MeterNum, SignalMeterEntry.MeterType);

                    if (double.IsNaN(rawValue))
                    {
                        value = MinDisplayDbVal;
                    }
                    else
                    {
                        // Rms readings use 20·log10 and the others 10·log10. Example: raw 0.1
                        // gives -20 dB under Rms and -10 dB otherwise; raw 0 gives negative
                        // infinity, which the later clip raises to -120.
                        value = (MeterType == PhaseScopeMeterType.Rms) ? 20.0 * Math.Log10(Math.Min(MaxSignalLevel, rawValue)) : 10.0 * Math.Log10(Math.Min(MaxSignalLevel, rawValue));
                    }

                    // 2nd: The DSP peak hold meter value
                    MeterEntry peakHoldMeterEntry = PeakHoldMeterEntry;
                    rawValue = MeterSlotsAssigner.GetMeterValue(peakHoldMeterEntry.MeterNum, PeakHoldMeterEntry.MeterType);

                    if (double.IsNaN(rawValue))
                    {
                        maxPeakDbValue = MinDisplayDbVal;
                    }
                    else
                    {
                        // The peak-hold reading gets the same formula but no MaxSignalLevel cap;
                        // the 0 dB clip below bounds it.
                        maxPeakDbValue = (MeterType == PhaseScopeMeterType.Rms) ? 20.0 * Math.Log10(rawValue) : 10.0 * Math.Log10(rawValue);
                    }
                }

                // Now work out what we need to do with the display value
                if (MeterType == PhaseScopeMeterType.Peak)
                {
                    // No response applied to Peak only meter.
                    // Just jump to new value
                    this.m_sampleDbVale = value;
                }
                else
                {
                    // We add a simple timestamp based response here since we can have big differences in DSP peak calculation rate.
                    long timestamp = System.Diagnostics.Stopwatch.GetTimestamp();
                    // Elapsed seconds since the previous step, from Stopwatch ticks; the timestamp
                    // is stored at once so each step covers only its own interval.
                    double diffSeconds = (double)(timestamp - this.m_timestampTicks) / (double)System.Diagnostics.Stopwatch.Frequency;
                    this.m_timestampTicks = timestamp;

                    // Equal levels count as increasing, so the attack speed is used and the cap
                    // makes the adjustment zero.
                    bool increasing = (value >= this.m_sampleDbVale);
                    double adjust = MeterConversion.PhaseScopeResponseToMeterResponse(increasing, this.m_sampleDbVale, DisplayType, m_attackSpeed, m_releaseSpeed);
                    adjust *= diffSeconds;
                    // The cap stops the step at the target. Example: sample -40, target -20, a
                    // rate of 100 dB/s over 0.05 s gives 5, so the level becomes -35; over 0.3 s
                    // it gives 30, capped at 20, landing on -20. When falling, Math.Max bounds a
                    // negative adjustment at the negative gap.
                    adjust = increasing ? Math.Min(adjust, value - this.m_sampleDbVale) : Math.Max(adjust, value - this.m_sampleDbVale);
                    this.m_sampleDbVale += adjust;
                }

                // Clip to meter display limits
                m_sampleDbVale = Math.Max(MinDisplayDbVal, m_sampleDbVale);
                // Peak-mode values above 0 dB and the negative infinity from a zero reading both
                // end up inside -120..0 here.
                m_sampleDbVale = Math.Min(MaxDisplayDbVal, m_sampleDbVale);

                // We don't do any response on the peak hold
                // We just clip to measure display limits
                this.m_peakDbValue = Math.Max(maxPeakDbValue, this.m_sampleDbVale);
                // No lower clip is needed because the sample is already at least -120. The value
                // is a fresh maximum on each tick, so any holding over time comes from the DSP
                // peak-hold meter itself.
                this.m_peakDbValue = Math.Min(MaxDisplayDbVal, this.m_peakDbValue);

                // Update view
                UpdateView();

            }
            finally
            {
                PerformanceProbe.End();
            }
        }

        private void s_refreshMeterReadingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                PerformanceProbe.Begin("PhaseScopeSignalMeter.RefreshMeterReading");

                // Exact equality with the floor works because the clip assigns that very constant,
                // so clipped silence reads as negative infinity.
                MeterReading = m_sampleDbVale.Equals(MinDisplayDbVal) ? double.NegativeInfinity : m_sampleDbVale;

                // Example with ReferenceDb -18: -30 is green, -10 takes ReferenceColour, and only
                // a level clipped to exactly 0 turns bright red.
                if (m_sampleDbVale < ReferenceDb)
                {
                    MeterReadingColour = LedColourType.Green;
                }
                else if (m_sampleDbVale < MaxDisplayDbVal)
                {
                    MeterReadingColour = ReferenceColour;
                }
                else
                {
                    MeterReadingColour = LedColourType.BrightRed;
                }
            }
            finally
            {
                PerformanceProbe.End();
            }
        }
        #endregion Language layer event handlers

        /// <summary>
        /// Called from the fast tick and when the bar becomes visible; it refreshes the mask and
        /// the peak marker but not UpperFill, which follows ReferenceDb only.
        /// </summary>
        private void UpdateView()
        {
            UpdatePlotMask();
            UpdatePeakHold();
        }

        private void UpdatePlotMask()
        {
            this.PlotMaskProportion = 1.0 - MeterConversion.GetMeterDisplayLevelProportion(this.m_sampleDbVale, DisplayType);
        }

        private void UpdatePeakHold()
        {
            if (this.PeakHoldVisibility != Visibility.Visible)
            {
                this.PeakHoldLevelProportion = 0.0;
                return;
            }

            this.PeakHoldLevelProportion = MeterConversion.GetMeterDisplayLevelProportion(this.m_peakDbValue, DisplayType);

            // Set colour
            UpdatePeakColour();
        }

        private void UpdatePeakColour()
        {
            // Peaks strictly above ReferenceDb take ReferenceColour; at or below it, the marker is
            // red.
            this.PeakColour = this.m_peakDbValue > ReferenceDb ? ReferenceColour : LedColourType.Red;
        }

        private void ResetSampleLevel()
        {
            this.m_sampleDbVale = MinDisplayDbVal;
            this.m_timestampTicks = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Public so callers can drop the marker to the current sample; the next fast tick
        /// recomputes it from the DSP peak-hold reading.
        /// </summary>
        public void ResetPeakLevel()
        {
            this.m_peakDbValue = this.m_sampleDbVale;
        }

        private void UpdateUpperFill()
        {
            this.UpperFillProportion = 1.0 - MeterConversion.GetMeterDisplayLevelProportion(ReferenceDb, DisplayType);
        }
    }
}
