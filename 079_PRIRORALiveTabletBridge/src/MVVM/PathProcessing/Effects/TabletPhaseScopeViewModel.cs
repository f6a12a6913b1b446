/*
 * Supplies the tablet phase scope panel with meter data. The constructor creates the meter and
 * control view models, and LoadInScope registers them with an assigner scope under fixed control
 * names. Update is polled to copy their current levels into bound array and scalar properties. It
 * reads the phase meter, lets the subclass refresh PhaseScopeValues through UpdateGraphValues,
 * rebuilds one fill value per phase scope source from raw meter slots, and takes the first Leq
 * level. Each setter raises a property change so a bound view redraws.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    // a common base class for Phase Scope VM
    public abstract class TabletPhaseScopeViewModel : PhaseScopeSmallScreenViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Filled by the subclass in UpdateGraphValues; the protected setter raises the change
        /// notice so the scope graph redraws.
        /// </summary>
        private double[] m_phaseScopeValues; public double[] PhaseScopeValues
        {
            get { return m_phaseScopeValues; }
            protected set
            {
                m_phaseScopeValues = value;
                OnPropertyChanged("PhaseScopeValues");
            }
        }
        /// <summary>
        /// Called from Update after PhaseMeterValue is refreshed and before the channel bars are
        /// rebuilt; each subclass fills PhaseScopeValues here.
        /// </summary>
        protected abstract void UpdateGraphValues();

        public TabletPhaseMeterLevel PhaseMeter { get; private set; }

        private double[] m_phaseMeterValue; public double[] PhaseMeterValue
        {
            get { return m_phaseMeterValue; }
            private set
            {
                m_phaseMeterValue = value;
                OnPropertyChanged("PhaseMeterValue");
            }
        }

        /// <summary>
        /// Its NumberOfBars is reset to the source count on every update, but ChannelMeterValues is
        /// computed from raw meter slots rather than read from this meter.
        /// </summary>
        public TabletMeteredSignalFillLevelVm ChannelMeter { get; private set; }

        private double[] m_channelMeterValues; public double[] ChannelMeterValues
        {
            get { return m_channelMeterValues; }
            private set
            {
                m_channelMeterValues = value;
                OnPropertyChanged("ChannelMeterValues");
            }
        }

        public TabletMeteredSignaldBLevel LeqMeterDisplay { get; private set; } // cannot use TabletMeteredPhaseCorrelator since enums should be converted

        private double m_leqMeterValues; public double LeqMeterValues
        {
            get { return m_leqMeterValues; }
            private set
            {
                m_leqMeterValues = value;
                OnPropertyChanged("LeqMeterValues");
            }
        }

        public TabletInputViewModel TabletMeterTypeVm { get; private set; }
        public TabletInputViewModel TabletPeakHoldTimeVm { get; private set; }
        public TabletInputViewModel TabletLeqIntegrationVm { get; private set; }
        public LedSwitchAssignerControlViewModel PeakHoldReset { get; private set; }
        public LedSwitchAssignerControlViewModel LeqReset { get; private set; }

        /// <summary>
        /// Clamp range in dB for each channel bar; NaN readings also fall to the -120 floor.
        /// </summary>
        private const double MinDisplayDbVal = -120.0;
        private const double MaxDisplayDbVal = 0;

        // till 100dBFS
        private const double MaxSignalLevel = 1e10;

        /// <summary>
        /// ChannelMeter gets its display type here, while PhaseMeter gets its display type in
        /// LoadInScope after the controls are built.
        /// </summary>
        public TabletPhaseScopeViewModel(EffectsRackType fxRackType)
            : base(fxRackType)
        {
            PhaseMeter = new TabletPhaseMeterLevel();
            ChannelMeter = new TabletMeteredSignalFillLevelVm();
            ChannelMeter.SetMeterDisplayType(MeterDisplayType.PhaseScopeSignal);
            // for tablet 
            TabletMeterTypeVm = new TabletInputViewModel();
            TabletPeakHoldTimeVm = new TabletInputViewModel();
            TabletLeqIntegrationVm = new TabletInputViewModel();
            PeakHoldReset = new LedSwitchAssignerControlViewModel();
            LeqReset = new LedSwitchAssignerControlViewModel();
            LeqMeterDisplay = new TabletMeteredSignaldBLevel();
        }

        /// <summary>
        /// Declared new rather than override, so it hides the base method. Because the class lists
        /// ILoadsInAssignerScope again, calls through that interface reach this version, and being
        /// virtual lets subclasses extend it. The base controls load first, then each tablet view
        /// model is built under its control name.
        /// </summary>
        public new virtual void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { PhaseMeter, "TabPhaseMeter" },
                { ChannelMeter, "TabPhaseChannelMeter" },
                { TabletMeterTypeVm, "TabletSignalMeterType" },
                { TabletPeakHoldTimeVm, "TabletSignalMeterPeakHoldTime" },
                { TabletLeqIntegrationVm, "TabletLeqIntegration" },
                { PeakHoldReset, "PeakHoldReset" },
                { LeqReset, "LeqReset" },
                { LeqMeterDisplay, "LeqMeterDisplay" }
            });
            PhaseMeter.SetMeterDisplayType(MeterDisplayType.PhaseScopeSignal);
        }

        // [FullScreen] Update
        public void Update()
        {
            // PhaseMeterValue is set on every call, ChannelMeterValues only when the phase scope
            // source list exists, and LeqMeterValues only when the Leq meter returns at least one
            // level; otherwise the last two keep their previous values.
            PhaseMeterValue = PhaseMeter.GetMeterLevelsAsDoubleArray();
            UpdateGraphValues();
            UpdatePhaseMeterLevel();
            double[] levels = LeqMeterDisplay.GetMeterLevelsAsDoubleArray();
            if (levels.Length > 0)
            {
                LeqMeterValues = levels[0];
            }
        }

        private void UpdatePhaseMeterLevel()
        {
            #region for fillnon phase meter
            // Without a phase scope, meter or source list, the bars are left as they were.
            if (PhaseScopeBasic != null &&
                    PhaseScopeBasic.PhaseScopeMeter != null &&
                    PhaseScopeBasic.PhaseScopeMeter.SourceInfoList != null)
            {
                // One bar per source, resized on every call so it follows changes in the source
                // list.
                ChannelMeter.NumberOfBars = PhaseScopeBasic.PhaseScopeMeter.SourceInfoList.Count;
                double[] valueList = new double[ChannelMeter.NumberOfBars];
                for (int ii = 0; ii < PhaseScopeBasic.PhaseScopeMeter.SourceInfoList.Count; ++ii)
                {
                    double valueInDbfs;
                    // A null source leaves the default MeterEntry, which is still passed to
                    // GetRawMeterValue.
                    MeterEntry meterEntryToUse = default(MeterEntry);
                    // Get the next meter entry to use
                    if ( ii >= 0 && 
                        ii < PhaseScopeBasic.PhaseScopeMeter.SourceInfoList.Count && 
                        PhaseScopeBasic.PhaseScopeMeter.SourceInfoList[ii] != null)
                    {
                        meterEntryToUse = PhaseScopeBasic.PhaseScopeMeter.SourceInfoList[ii].MeterEntry; // shouldn't be required (is for buffer overruns during build)
                    }
                    double value = MeterSlots.GetRawMeterValue(meterEntryToUse);
                    if (double.IsNaN(value))
                    {
                        valueInDbfs = MinDisplayDbVal;
                    }
                    else
                    {
                        // The raw value is treated as power, so 10·log10 gives dB: for example,
                        // 0.01 gives -20 dB. The 1e10 cap limits the result to 100 dB before
                        // clamping. A raw 0 gives negative infinity, which the Max below raises to
                        // -120.
                        valueInDbfs = 10.0 * System.Math.Log10(System.Math.Min(MaxSignalLevel, value));
                    }
                    // Clamped to [-120, 0], so a capped 100 dB reading ends at 0; the clamped dB
                    // value is then mapped to a fill proportion through the PhaseScopeSignal meter
                    // table.
                    valueInDbfs = System.Math.Max(MinDisplayDbVal, valueInDbfs);
                    valueInDbfs = System.Math.Min(MaxDisplayDbVal, valueInDbfs);
                    // convert value to meter fill proportion
                    valueList[ii] = MeterTableScale.GetMeterFill(
                            valueInDbfs,
                            MeterDisplayType.PhaseScopeSignal,
                            null);
                }
                // Assigned once after the loop, so the view gets one notice covering all bars.
                ChannelMeterValues = valueList;
            }
            #endregion
        }
    }
}
