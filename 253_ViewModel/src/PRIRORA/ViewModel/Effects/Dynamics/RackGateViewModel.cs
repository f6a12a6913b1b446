/*
 * Builds a rack gate's mode switches, traffic light meter and LED, filter, solo and external
 * sidechain switches, and seven continuous parameters, registering all of them as children in the
 * constructor. LoadInScope later binds those same fourteen instances to assigner control names. It
 * relies on the constructor having run, so that no dictionary key is null.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    public class RackGateViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Constant rack type identifying this view model as the gate, independent of any state.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.RackGate; }
        }

        public LedSwitchAssignerControlViewModel RmsMode { get; private set; }
        public LedSwitchAssignerControlViewModel PeakMode { get; private set; }
        public MeterViewModel TrafficLightMeter { get; private set; }
        public LedAssignerControlViewModel TrafficLightMeterIn { get; private set; }
        public LedSwitchAssignerControlViewModel FiltersIn { get; private set; }
        public LedSwitchAssignerControlViewModel Solo { get; private set; }
        public LedSwitchAssignerControlViewModel ExternalSideChain { get; private set; }

        public SelectableRealAssignerControlData HpfFrequency { get; private set; }
        public SelectableRealAssignerControlData LpfFrequency { get; private set; }
        public SelectableRealAssignerControlData Threshold { get; private set; }
        public SelectableRealAssignerControlData Attack { get; private set; }
        public SelectableRealAssignerControlData Hold { get; private set; }
        public SelectableRealAssignerControlData Release { get; private set; }
        public SelectableRealAssignerControlData Range { get; private set; }

        public RackGateViewModel()
        {
            // Each property is assigned inside the array initializer, so the instance stored in
            // the property and the child registered with AddChildren are the same object.
            AddChildren(new UIFramework.ViewModel[] {
                RmsMode = new LedSwitchAssignerControlViewModel(),
                PeakMode = new LedSwitchAssignerControlViewModel(),
                TrafficLightMeter = new MeterViewModel(),
                TrafficLightMeterIn = new LedAssignerControlViewModel(),
                FiltersIn = new LedSwitchAssignerControlViewModel(),
                Solo = new LedSwitchAssignerControlViewModel(),
                ExternalSideChain = new LedSwitchAssignerControlViewModel(),
                HpfFrequency = new SelectableRealAssignerControlData(),
                LpfFrequency = new SelectableRealAssignerControlData(),
                Threshold = new SelectableRealAssignerControlData(),
                Attack = new SelectableRealAssignerControlData(),
                Hold = new SelectableRealAssignerControlData(),
                Release = new SelectableRealAssignerControlData(),
                Range = new SelectableRealAssignerControlData()
            });
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Maps the fourteen controls created in the constructor to their names, and
            // Dictionary.Add throws on a repeated key. Some names differ from the property names,
            // such as SideChainSolo for Solo and ExtSideChain for ExternalSideChain. RMSMode also
            // differs in case from RmsMode.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                { RmsMode, "RMSMode" },
                { PeakMode, "PeakMode" },
                { TrafficLightMeter, "TrafficLightMeter" },
                { TrafficLightMeterIn, "TrafficLightMeterIn" },
                { FiltersIn, "FiltersIn" },
                { Solo, "SideChainSolo" },
                { ExternalSideChain, "ExtSideChain" },
                { HpfFrequency, "HpfFreq" },
                { LpfFrequency, "LpfFreq" },
                { Threshold, "Threshold" },
                { Attack, "Attack" },
                { Hold, "Hold" },
                { Release, "Release" },
                { Range, "Range" },
            });
        }
    }
}
