/*
 * Tablet view model for a compressor and gate dynamics section: it holds many assigner controls
 * and labels, turns compressor and gate parameters into plot point arrays, and exposes meter
 * readings. The constructor creates every control, wires value changes of threshold, knee, ratio
 * and makeup or slope into two graph calculators, and seeds each graph once if its ratio is
 * positive. When a calculator raises GraphChanged, the matching property is replaced with a new
 * point array and raises PropertyChanged. Load binds each control to a named assigner slot under
 * the instance prefix. The two Update methods are called from outside to refresh the meter values.
 */
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletDynamicsVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        /// <summary>
        /// Passed as NamePrefix in Load, so every slot name below is scoped to this instance.
        /// </summary>
        private readonly string m_instancePrefix;

        /// <summary>
        /// These two calculators are the only source of the plot arrays; each is fed by its own
        /// value-change handler.
        /// </summary>
        private readonly CompDynGraphCalc m_compPlot;
        private readonly GateDynGraphCalc m_gatePlot;
        private double[] m_compGraphPoints;
        private double[] m_gateGraphPoints;
        private double[] m_compMeterValue;
        /// <summary>
        /// Private and read only by UpdateGateStatus, unlike the compressor meter, which is public
        /// as CompMeter.
        /// </summary>
        private readonly TabletMeteredCompressionLevel m_gateMeter;
        /// <summary>
        /// Stays at 0 until UpdateGateStatus finds at least one bar on the gate meter.
        /// </summary>
        private double m_gateMeterValue;

        /// <summary>
        /// Each setter raises PropertyChanged with a literal name, so renaming a property means
        /// changing its string too, or bindings stop updating.
        /// </summary>
        public double[] CompPlotValueArrays
        {
            get => m_compGraphPoints;
            private set
            {
                m_compGraphPoints = value;
                OnPropertyChanged("CompPlotValueArrays");
            }
        }

        public double[] GatePlotValueArrays
        {
            get => m_gateGraphPoints;
            private set
            {
                m_gateGraphPoints = value;
                OnPropertyChanged("GatePlotValueArrays");
            }
        }

        public TabletMeteredCompressionLevel CompMeter { get; private set; }
        /// <summary>
        /// Replaced as a whole array on each UpdateCompMeterValue call, which raises one change
        /// notice per call.
        /// </summary>
        public double[] CompMeterValue
        {
            get => m_compMeterValue;
            private set
            {
                m_compMeterValue = value;
                OnPropertyChanged("CompMeterValue");
            }
        }
        public double GateMeterValue
        {
            get => m_gateMeterValue;
            private set
            {
                m_gateMeterValue = value;
                OnPropertyChanged("GateMeterValue");
            }
        }
        /// <summary>
        /// Every control from here down is created in the constructor and bound in Load to a slot
        /// whose name often differs from the property, e.g. Makeup to "BarCompGain" and GateRatio
        /// to "BarGateRange".
        /// </summary>
        public LedSwitchAssignerControlViewModel CompReset { get; private set; }
        public LedSwitchAssignerControlViewModel GateReset { get; private set; }
        public LedSwitchAssignerControlViewModel GateMeterIn { get; private set; }
        public RealAssignerControlViewModel CompFrqHPF { get; private set; }
        public RealAssignerControlViewModel CompFrqLPF { get; private set; }
        public RealAssignerControlViewModel GateFrqHPF { get; private set; }
        public RealAssignerControlViewModel GateFrqLPF { get; private set; }
        public RealAssignerControlViewModel Makeup { get; private set; }
        public RealAssignerControlViewModel CompMix { get; private set; }
        public LabelDisplayViewModel CompFrqHPFLbl { get; private set; }
        public LabelDisplayViewModel CompFrqLPFLbl { get; private set; }
        public LabelDisplayViewModel GateFrqHPFLbl { get; private set; }
        public LabelDisplayViewModel GateFrqLPFLbl { get; private set; }
        public LabelDisplayViewModel MakeupLbl { get; private set; }
        public LabelDisplayViewModel CompMixLbl { get; private set; }
        public LedSwitchAssignerControlViewModel CompFiltersIn { get; private set; }
        public LedSwitchAssignerControlViewModel CompExtKey { get; private set; }
        public LedSwitchAssignerControlViewModel CompKeySolo { get; private set; }
        public LedSwitchAssignerControlViewModel CompTubeIn { get; private set; }
        public LedSwitchAssignerControlViewModel GateFiltersIn { get; private set; }
        public LedSwitchAssignerControlViewModel GateExtKey { get; private set; }
        public LedSwitchAssignerControlViewModel GateKeySolo { get; private set; }
        public LedSwitchAssignerControlViewModel GateExpander { get; private set; }
        public LedSwitchAssignerControlViewModel AutoGain { get; private set; }
        public RealAssignerControlViewModel CompThreshold { get; private set; }
        public RealAssignerControlViewModel CompRatio { get; private set; }
        public RealAssignerControlViewModel CompKnee { get; private set; }
        public LabelDisplayViewModel CompThresholdLbl { get; private set; }
        public LabelDisplayViewModel CompRatioLbl { get; private set; }
        public LabelDisplayViewModel CompKneeLbl { get; private set; }
        public RealAssignerControlViewModel CompAttack { get; private set; }
        public RealAssignerControlViewModel CompRelease { get; private set; }
        public RealAssignerControlViewModel CompHold { get; private set; }
        public LabelDisplayViewModel CompAttackLbl { get; private set; }
        public LabelDisplayViewModel CompReleaseLbl { get; private set; }
        public LabelDisplayViewModel CompHoldLbl { get; private set; }
        public RealAssignerControlViewModel GateThreshold { get; private set; }
        public RealAssignerControlViewModel GateRatio { get; private set; }
        public RealAssignerControlViewModel GateKnee { get; private set; }
        public RealAssignerControlViewModel GateSlope { get; private set; }
        public LabelDisplayViewModel GateThresholdLbl { get; private set; }
        public LabelDisplayViewModel GateRatioLbl { get; private set; }
        public LabelDisplayViewModel GateKneeLbl { get; private set; }
        public RealAssignerControlViewModel GateAttack { get; private set; }
        public RealAssignerControlViewModel GateRelease { get; private set; }
        public RealAssignerControlViewModel GateHold { get; private set; }
        public LabelDisplayViewModel GateAttackLbl { get; private set; }
        public LabelDisplayViewModel GateReleaseLbl { get; private set; }
        public LabelDisplayViewModel GateHoldLbl { get; private set; }
        /// <summary>
        /// Getter-only, so it is set once in the constructor and the duck-mode handler always sees
        /// the same instance.
        /// </summary>
        public LedSwitchAssignerControlViewModel DuckMode { get; }

        /// <summary>
        /// Fallback gate meter values used by UpdateGateStatus when no meter entry yields a number:
        /// METER_CLOSED_DSP when GateMeterIn is lit, METER_OFF_DSP otherwise.
        /// </summary>
        const double METER_OFF_DSP = 9d;
        const double METER_CLOSED_DSP = 0.0;

        public TabletDynamicsVm(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;

            // All controls are created before any wiring below, because the wiring reads their
            // Value objects and DuckMode's LED state.
            CompMeter = new TabletMeteredCompressionLevel();
            m_gateMeter = new TabletMeteredCompressionLevel();
            GateMeterIn = new LedSwitchAssignerControlViewModel();
            CompReset = new LedSwitchAssignerControlViewModel();
            GateReset = new LedSwitchAssignerControlViewModel();
            CompFrqHPF = new RealAssignerControlViewModel();
            CompFrqLPF = new RealAssignerControlViewModel();
            GateFrqHPF = new RealAssignerControlViewModel();
            GateFrqLPF = new RealAssignerControlViewModel();
            Makeup = new RealAssignerControlViewModel();
            CompMix = new RealAssignerControlViewModel();
            CompFrqHPFLbl = new LabelDisplayViewModel();
            CompFrqLPFLbl = new LabelDisplayViewModel();
            GateFrqHPFLbl = new LabelDisplayViewModel();
            GateFrqLPFLbl = new LabelDisplayViewModel();
            MakeupLbl = new LabelDisplayViewModel();
            CompMixLbl = new LabelDisplayViewModel();
            CompFiltersIn = new LedSwitchAssignerControlViewModel();
            CompExtKey = new LedSwitchAssignerControlViewModel();
            CompKeySolo = new LedSwitchAssignerControlViewModel();
            CompTubeIn = new LedSwitchAssignerControlViewModel();
            GateFiltersIn = new LedSwitchAssignerControlViewModel();
            GateExtKey = new LedSwitchAssignerControlViewModel();
            GateKeySolo = new LedSwitchAssignerControlViewModel();
            GateExpander = new LedSwitchAssignerControlViewModel();
            AutoGain = new LedSwitchAssignerControlViewModel();
            CompThreshold = new RealAssignerControlViewModel();
            CompRatio = new RealAssignerControlViewModel();
            CompKnee = new RealAssignerControlViewModel();
            CompThresholdLbl = new LabelDisplayViewModel();
            CompRatioLbl = new LabelDisplayViewModel();
            CompKneeLbl = new LabelDisplayViewModel();
            CompAttack = new RealAssignerControlViewModel();
            CompRelease = new RealAssignerControlViewModel();
            CompHold = new RealAssignerControlViewModel();
            CompAttackLbl = new LabelDisplayViewModel();
            CompReleaseLbl = new LabelDisplayViewModel();
            CompHoldLbl = new LabelDisplayViewModel();
            GateThreshold = new RealAssignerControlViewModel();
            GateRatio = new RealAssignerControlViewModel();
            GateKnee = new RealAssignerControlViewModel();
            GateSlope = new RealAssignerControlViewModel();
            GateThresholdLbl = new LabelDisplayViewModel();
            GateRatioLbl = new LabelDisplayViewModel();
            GateKneeLbl = new LabelDisplayViewModel();
            GateAttack = new RealAssignerControlViewModel();
            GateRelease = new RealAssignerControlViewModel();
            GateHold = new RealAssignerControlViewModel();
            GateAttackLbl = new LabelDisplayViewModel();
            GateReleaseLbl = new LabelDisplayViewModel();
            GateHoldLbl = new LabelDisplayViewModel();
            DuckMode = new LedSwitchAssignerControlViewModel();

            m_compPlot = new CompDynGraphCalc(332, 80);
            // GraphChanged is hooked before the seed call, so if SetValues raises it,
            // CompPlotValueArrays is already filled.
            m_compPlot.GraphChanged += CompressorMultiGraphCalc_GraphChanged;
            CompThreshold.Value.ValueChanged += OnCompPropertyChanged;
            CompKnee.Value.ValueChanged += OnCompPropertyChanged;
            CompRatio.Value.ValueChanged += OnCompPropertyChanged;
            Makeup.Value.ValueChanged += OnCompPropertyChanged;
            // Seeds only when ratio is positive; otherwise CompPlotValueArrays stays unset until a
            // later change passes the same test.
            if (CompRatio.Value.Value > 0)
            {
                // Argument order is ratio, makeup, threshold, knee, matching
                // OnCompPropertyChanged.
                m_compPlot.SetValues(CompRatio.Value.Value, Makeup.Value.Value, CompThreshold.Value.Value,
                    CompKnee.Value.Value);
            }

            m_gatePlot = new GateDynGraphCalc(332, 80);
            m_gatePlot.GraphChanged += GateMultiGraphCalc_GraphChanged;

            // Four sources feed the gate plot: threshold, knee, ratio and slope.
            GateThreshold.Value.ValueChanged += OnGatePropertyChanged;
            GateKnee.Value.ValueChanged += OnGatePropertyChanged;
            GateRatio.Value.ValueChanged += OnGatePropertyChanged;
            GateSlope.Value.ValueChanged += OnGatePropertyChanged;

            if (GateRatio.Value.Value > 0)
            {
                // Argument order is ratio, slope, threshold, knee, duck state; DuckMode was
                // created above, so its state can be read here.
                m_gatePlot.SetValues(GateRatio.Value.Value, GateSlope.Value.Value, GateThreshold.Value.Value, GateKnee.Value.Value, DuckMode.BoolLedState);
            }
            // Hooked after seeding, so later LED changes reach the gate plot only through the
            // handler below.
            DuckMode.BoolLedStateChanged += DuckMode_BoolLedStateChanged;
        }

        private void DuckMode_BoolLedStateChanged(object sender, EventArgs e)
        {
            // Passes default (0) for ratio, slope, threshold and knee, with only the duck state
            // taken from the switch.
            m_gatePlot.SetValues(default, default, default, default, DuckMode.BoolLedState);
        }

        public void OnCompPropertyChanged(object obj, EventArgs args)
        {
            // Same positive-ratio test as the constructor: with ratio 0 or below, changes to any
            // of the four values leave the last plot in place; with ratio 2 the call is
            // SetValues(2, makeup, threshold, knee).
            if (CompRatio.Value.Value > 0)
            {
                m_compPlot.SetValues(CompRatio.Value.Value, Makeup.Value.Value, CompThreshold.Value.Value, CompKnee.Value.Value);
            }
        }

        public void OnGatePropertyChanged(object obj, EventArgs args)
        {
            // Pushes values only while ratio is 0 or below and slope is at least 1, e.g. ratio -10
            // with slope 2 calls SetValues, but ratio -10 with slope 0.5 does not; this overload
            // omits the duck state.
            if (GateRatio.Value.Value <= 0 &&
                GateSlope.Value.Value >= 1)
            {
                m_gatePlot.SetValues(GateRatio.Value.Value, GateSlope.Value.Value, GateThreshold.Value.Value, GateKnee.Value.Value);
            }
        }

        public override void Load()
        {
            // The base container loads first, then the controls are bound.
            base.Load();
            new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1,
                NamePrefix = m_instancePrefix
            }.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { CompReset, "CompReset" },
                { GateReset, "GateReset" },
                { CompMeter, "CompressorMeter" },
                { m_gateMeter, "GateMeter" },
                { GateMeterIn, "GateMeterIn" },
                { CompFrqHPF, "BarCompHPF" },
                { CompFrqLPF, "BarCompLPF" },
                { GateFrqHPF, "BarGateHPF" },
                { GateFrqLPF, "BarGateLPF" },
                { Makeup, "BarCompGain" },
                { CompMix, "BarCompMix" },
                { CompFrqHPFLbl, "CompHPF" },
                { CompFrqLPFLbl, "CompLPF" },
                { GateFrqHPFLbl, "GateHPF" },
                { GateFrqLPFLbl, "GateLPF" },
                { MakeupLbl, "CompGain" },
                { CompMixLbl, "CompMix" },
                { CompFiltersIn, "CompFilters" },
                { CompExtKey, "DynCompKeyListen" },
                { CompKeySolo, "CompKeySolo" },
                { CompTubeIn, "CompTubeIn" },
                { GateFiltersIn, "GateFilters" },
                { GateExtKey, "DynGateKeyListen" },
                { GateKeySolo, "GateKeySolo" },
                { GateExpander, "GateExpander" },
                { AutoGain, "DynAutoGain" },
                { CompThreshold, "BarCompThreshold" },
                { CompRatio, "BarCompRatio" },
                { CompKnee, "BarCompKnee" },
                { CompThresholdLbl, "CompThreshold" },
                { CompRatioLbl, "CompRatio" },
                { CompKneeLbl, "CompKnee" },
                { GateThreshold, "BarGateThreshold" },
                { GateRatio, "BarGateRange" },
                { GateKnee, "BarGateKnee" },
                { GateThresholdLbl, "GateThreshold" },
                { GateRatioLbl, "GateRange" },
                { GateKneeLbl, "GateKnee" },
                { CompAttack, "BarCompAttack" },
                { CompRelease, "BarCompRelease" },
                { CompHold, "BarCompHold" },
                { GateAttack, "BarGateAttack" },
                { GateRelease, "BarGateRelease" },
                { GateHold, "BarGateHold" },
                { CompAttackLbl, "CompAttack" },
                { CompReleaseLbl, "CompRelease" },
                { CompHoldLbl, "CompHold" },
                { GateAttackLbl, "GateAttack" },
                { GateReleaseLbl, "GateRelease" },
                { GateHoldLbl, "GateHold" },
                { GateSlope, "GateSlope" },
                { DuckMode, "DuckMode" }
            });
            // Only the compressor meter gets a display type here; the gate meter keeps whatever it
            // was built with.
            CompMeter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
        }

        public void CompressorMultiGraphCalc_GraphChanged(object obj, EventArgs args)
        {
            // Pulls a new array from the calculator on each event; the setter raises a change
            // notice even when the contents are unchanged.
            CompPlotValueArrays = m_compPlot.GetPlotValueArray();
        }

        public void GateMultiGraphCalc_GraphChanged(object obj, EventArgs args)
        {
            GatePlotValueArrays = m_gatePlot.GetPlotValueArray();
        }

        public void UpdateCompMeterValue()
        {
            // Reads the current levels from CompMeter and publishes them through the notifying
            // setter.
            CompMeterValue = CompMeter.GetMeterLevelsAsDoubleArray();
        }

        public void UpdateGateStatus()
        {
            // using the highest meter value for the gate meter
            double highestLevel = double.NaN;
            // With no meter or no bars nothing is assigned, so GateMeterValue keeps its previous
            // value.
            if (m_gateMeter != null &&
                m_gateMeter.SingleMeterBars != null &&
                m_gateMeter.SingleMeterBars.Count > 0)
            {
                // Only the first bar is scanned; any other bars are ignored.
                var bar = m_gateMeter.SingleMeterBars[0];
                if (bar != null)
                {
                    foreach (var meterEntry in bar.MeterEntries)
                    {
                        double val = MeterSlots.GetRawMeterValue(meterEntry);
                        // double.CompareTo ranks NaN below every number, so the first real value
                        // replaces the NaN start and NaN entries never win, e.g. entries -20, NaN,
                        // -5 leave -5.
                        if (highestLevel.CompareTo(val) < 0)
                        {
                            highestLevel = val;
                        }
                    }
                }
                // NaN here means the bar was null, had no entries, or every entry was NaN; the
                // fallback then depends on GateMeterIn.
                if (double.IsNaN(highestLevel))
                {
                    if(GateMeterIn.BoolLedState)
                    {
                        highestLevel = METER_CLOSED_DSP;
                    }
                    else
                    {
                        highestLevel = METER_OFF_DSP;
                    }
                }
                GateMeterValue = highestLevel;
            }
        }
    }
}
