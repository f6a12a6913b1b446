/*
 * Builds a compact gate panel out of switch, real-value, label and meter child view models. The
 * constructor creates each child once, keeps it in a readonly field and registers it in a single
 * AddChildren call, and the getters return those same instances. LoadInScope passes the controls
 * to the assigner scope in one BuildAssignerControls call, each paired with a name string. It then
 * hands the gate meter over separately through ExtendAndLoad.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    /// <summary>
    /// Holds no state beyond the child instances made in the constructor; implementing
    /// ILoadsInAssignerScope lets a scope call LoadInScope on it.
    /// </summary>
    public class RackGateSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Five LED switches cover RMS mode, peak mode, filters-in, solo and external side chain;
        /// duckMode, a sixth, is declared last and also added last.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel rmsMode;
        private readonly LedSwitchAssignerControlViewModel peakMode;
        private readonly LedSwitchAssignerControlViewModel filtersIn;
        private readonly LedSwitchAssignerControlViewModel solo;
        private readonly LedSwitchAssignerControlViewModel externalSideChain;
        /// <summary>
        /// Each real-valued control is followed by its own LabelDisplayViewModel, and LoadInScope
        /// maps the label under the control's name with "Display" appended, for example Hold and
        /// HoldDisplay.
        /// </summary>
        private readonly RealAssignerControlViewModel hpfFrequency;
        private readonly LabelDisplayViewModel hpfFreqLabel;
        private readonly RealAssignerControlViewModel lpfFrequency;
        private readonly LabelDisplayViewModel lpfFreqLabel;
        private readonly RealAssignerControlViewModel threshold;
        private readonly LabelDisplayViewModel thresholdLabel;
        private readonly RealAssignerControlViewModel attack;
        private readonly LabelDisplayViewModel attackLabel;
        private readonly RealAssignerControlViewModel hold;
        private readonly LabelDisplayViewModel holdLabel;
        private readonly RealAssignerControlViewModel release;
        private readonly LabelDisplayViewModel releaseLabel;
        private readonly RealAssignerControlViewModel range;
        private readonly LabelDisplayViewModel rangeLabel;
        /// <summary>
        /// This is the one child left out of the BuildAssignerControls map; LoadInScope passes it
        /// to ExtendAndLoad, which takes ILoadsInAssignerScope objects instead of control builders.
        /// </summary>
        private readonly GateMeterViewModel gateMeter;
        private readonly LedSwitchAssignerControlViewModel duckMode;

        public RackGateSmallScreenViewModel()
        {
            // Each assignment inside the argument list sets the readonly field and registers that
            // same instance as a child, so the field, its property and the child entry are one
            // object. A control added here also needs an entry in LoadInScope to be built.
            AddChildren(
                 rmsMode = new LedSwitchAssignerControlViewModel(),
                 peakMode = new LedSwitchAssignerControlViewModel(),
                 filtersIn = new LedSwitchAssignerControlViewModel(),
                 solo = new LedSwitchAssignerControlViewModel(),
                 externalSideChain = new LedSwitchAssignerControlViewModel(),
                 hpfFrequency = new RealAssignerControlViewModel(),
                 hpfFreqLabel = new LabelDisplayViewModel(),
                 lpfFrequency = new RealAssignerControlViewModel(),
                 lpfFreqLabel = new LabelDisplayViewModel(),
                 threshold = new RealAssignerControlViewModel(),
                 thresholdLabel = new LabelDisplayViewModel(),
                 attack = new RealAssignerControlViewModel(),
                 attackLabel = new LabelDisplayViewModel(),
                 hold = new RealAssignerControlViewModel(),
                 holdLabel = new LabelDisplayViewModel(),
                 release = new RealAssignerControlViewModel(),
                 releaseLabel = new LabelDisplayViewModel(),
                 range = new RealAssignerControlViewModel(),
                 rangeLabel = new LabelDisplayViewModel(),
                 gateMeter = new GateMeterViewModel(),
                 duckMode = new LedSwitchAssignerControlViewModel()
            );
        }

        /// <summary>
        /// Returns the same fixed relative path on every call, whatever the controls hold; each
        /// doubled backslash is the C# escape for a single backslash.
        /// </summary>
        public string RackGateImage => "Dynamics\\Gate\\Gat-visual-57.png";

        public LedSwitchAssignerControlViewModel RmsMode => rmsMode;

        public LedSwitchAssignerControlViewModel PeakMode => peakMode;

        public LedSwitchAssignerControlViewModel FiltersIn => filtersIn;

        /// <summary>
        /// LoadInScope registers this switch under "SideChainSolo", not "Solo".
        /// </summary>
        public LedSwitchAssignerControlViewModel Solo => solo;

        public LedSwitchAssignerControlViewModel ExternalSideChain => externalSideChain;

        public RealAssignerControlViewModel HpfFrequency => hpfFrequency;

        public LabelDisplayViewModel HpfFreqLabel => hpfFreqLabel;

        public RealAssignerControlViewModel LpfFrequency => lpfFrequency;

        public LabelDisplayViewModel LpfFreqLabel => lpfFreqLabel;

        public RealAssignerControlViewModel Threshold => threshold;

        public LabelDisplayViewModel ThresholdLabel => thresholdLabel;

        public RealAssignerControlViewModel Attack => attack;

        public LabelDisplayViewModel AttackLabel => attackLabel;

        public RealAssignerControlViewModel Hold => hold;

        public LabelDisplayViewModel HoldLabel => holdLabel;

        public RealAssignerControlViewModel Release => release;

        public LabelDisplayViewModel ReleaseLabel => releaseLabel;

        public RealAssignerControlViewModel Range => range;

        public LabelDisplayViewModel RangeLabel => rangeLabel;

        public GateMeterViewModel GateMeter => gateMeter;

        public LedSwitchAssignerControlViewModel DuckMode => duckMode;

        /// <summary>
        /// Virtual, so subclasses can override it; an override that still wants these controls
        /// built has to call base.LoadInScope.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // The map is keyed by control instance with the name as its value. A Dictionary
            // initializer calls Add, so a repeated control would throw ArgumentException and a
            // null one ArgumentNullException before the scope is reached. Here every key is a
            // distinct instance from the constructor.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        {RmsMode, "RMSMode"},
                                                        {PeakMode, "PeakMode"},
                                                        {FiltersIn, "FiltersIn"},
                                                        {Solo, "SideChainSolo"},
                                                        {ExternalSideChain, "ExternalSideChain"},
                                                        {HpfFrequency, "HpfFreq"},
                                                        {HpfFreqLabel, "HpfFreqDisplay"},
                                                        {LpfFrequency, "LpfFreq"},
                                                        {LpfFreqLabel, "LpfFreqDisplay"},
                                                        {Threshold, "Threshold"},
                                                        {ThresholdLabel, "ThresholdDisplay"},
                                                        {Attack, "Attack"},
                                                        {AttackLabel, "AttackDisplay"},
                                                        {Hold, "Hold"},
                                                        {HoldLabel, "HoldDisplay"},
                                                        {Release, "Release"},
                                                        {ReleaseLabel, "ReleaseDisplay"},
                                                        {Range, "Range"},
                                                        {RangeLabel, "RangeDisplay"},
                                                        {DuckMode, "DuckMode"}
                                                    });

            // This call runs after BuildAssignerControls, so the controls map has been handed over
            // before the meter is loaded.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                                            {
                                                {"", GateMeter},
                                            });
        }
    }
}
