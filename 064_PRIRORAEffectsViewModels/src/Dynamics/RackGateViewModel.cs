/*
 * Builds the full gate rack panel from child view models and reports its rack type as
 * EffectsRackType.RackGate. The constructor creates each child once, stores it in a readonly field
 * and registers it through one AddChildren call; the properties return those same instances.
 * LoadInScope passes every child to the assigner scope, each with a name string, in a single
 * BuildAssignerControls call. That call includes the traffic-light meter and its LED. Real-valued
 * parameters use SelectableRealAssignerControlData and have no separate label view models.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    /// <summary>
    /// Holds no state beyond its children; implementing ILoadsInAssignerScope lets a scope drive
    /// the loading.
    /// </summary>
    public class RackGateViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
    private readonly LedSwitchAssignerControlViewModel rmsMode;
    private readonly LedSwitchAssignerControlViewModel peakMode;
      /// <summary>
      /// The meter goes into the controls map beside the switches, so it is passed as an
      /// IBuildsAssignerControl key. In the small-screen gate, the meter goes through ExtendAndLoad
      /// instead.
      /// </summary>
      private readonly MeterViewModel trafficLightMeter;
      /// <summary>
      /// This LED sits next to the meter and is mapped as "TrafficLightMeterIn".
      /// </summary>
      private readonly LedAssignerControlViewModel trafficLightMeterIn;
    private readonly LedSwitchAssignerControlViewModel filtersIn;
    private readonly LedSwitchAssignerControlViewModel solo;
    private readonly LedSwitchAssignerControlViewModel externalSideChain;
    /// <summary>
    /// There are seven selectable real controls, and each is mapped by name in LoadInScope; the two
    /// filter frequencies map to "HpfFreq" and "LpfFreq".
    /// </summary>
    private readonly SelectableRealAssignerControlData hpfFrequency;
    private readonly SelectableRealAssignerControlData lpfFrequency;
    private readonly SelectableRealAssignerControlData threshold;
    private readonly SelectableRealAssignerControlData attack;
    private readonly SelectableRealAssignerControlData hold;
    private readonly SelectableRealAssignerControlData release;
    private readonly SelectableRealAssignerControlData range;
    private readonly LedSwitchAssignerControlViewModel duckMode;

        public RackGateViewModel()
        {
            // Assigning inside the argument list sets each readonly field and registers that same
            // instance, in the listed order. A new control needs an entry both here and in
            // LoadInScope.
            AddChildren(
                rmsMode = new LedSwitchAssignerControlViewModel(),
                peakMode = new LedSwitchAssignerControlViewModel(),
                trafficLightMeter = new MeterViewModel(),
                trafficLightMeterIn = new LedAssignerControlViewModel(),
                filtersIn = new LedSwitchAssignerControlViewModel(),
                solo = new LedSwitchAssignerControlViewModel(),
                externalSideChain = new LedSwitchAssignerControlViewModel(),
                hpfFrequency = new SelectableRealAssignerControlData(),
                lpfFrequency = new SelectableRealAssignerControlData(),
                threshold = new SelectableRealAssignerControlData(),
                attack = new SelectableRealAssignerControlData(),
                hold = new SelectableRealAssignerControlData(),
                release = new SelectableRealAssignerControlData(),
                range = new SelectableRealAssignerControlData(),
                duckMode = new LedSwitchAssignerControlViewModel()
                );
        }

        /// <summary>
        /// A constant that does not depend on any control state.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.RackGate;

        public LedSwitchAssignerControlViewModel RmsMode => rmsMode;

        public LedSwitchAssignerControlViewModel PeakMode => peakMode;

        public MeterViewModel TrafficLightMeter => trafficLightMeter;

        public LedAssignerControlViewModel TrafficLightMeterIn => trafficLightMeterIn;

        public LedSwitchAssignerControlViewModel FiltersIn => filtersIn;

        public LedSwitchAssignerControlViewModel Solo => solo;

        /// <summary>
        /// This switch is mapped as "ExtSideChain" in LoadInScope.
        /// </summary>
        public LedSwitchAssignerControlViewModel ExternalSideChain => externalSideChain;

        public SelectableRealAssignerControlData HpfFrequency => hpfFrequency;

        public SelectableRealAssignerControlData LpfFrequency => lpfFrequency;

        public SelectableRealAssignerControlData Threshold => threshold;

        public SelectableRealAssignerControlData Attack => attack;

        public SelectableRealAssignerControlData Hold => hold;

        public SelectableRealAssignerControlData Release => release;

        public SelectableRealAssignerControlData Range => range;

        public LedSwitchAssignerControlViewModel DuckMode => duckMode;

        /// <summary>
        /// Not virtual, so subclasses cannot override it the way they can in the small-screen gate
        /// model.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The Dictionary initializer calls Add, so a repeated control would throw
            // ArgumentException and a null one ArgumentNullException before BuildAssignerControls
            // runs. All fifteen keys are distinct instances made in the constructor.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        {RmsMode, "RMSMode"},
                                                        {PeakMode, "PeakMode"},
                                                        {TrafficLightMeter, "TrafficLightMeter"},
                                                        {TrafficLightMeterIn, "TrafficLightMeterIn"},
                                                        {FiltersIn, "FiltersIn"},
                                                        {Solo, "SideChainSolo"},
                                                        {ExternalSideChain, "ExtSideChain"},
                                                        {HpfFrequency, "HpfFreq"},
                                                        {LpfFrequency, "LpfFreq"},
                                                        {Threshold, "Threshold"},
                                                        {Attack, "Attack"},
                                                        {Hold, "Hold"},
                                                        {Release, "Release"},
                                                        {Range, "Range"},
                                                        {DuckMode, "DuckMode"}
                                                    });
        }
    }
}
