/*
 * Represents the full all-pass effect in the effects rack. It reports its rack type and registers
 * frequency, Q, order and phase controls plus a graph control as children. On LoadInScope it binds
 * the four controls by name, then loads the graph control in a scope extended with the "AllPass."
 * key.
 */
namespace PRIRORA.Effects.ViewModels.Other
{
    using NetworkTypes;
    using UIFramework.Assigner;

    public class AllPassViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AllPassViewModel()
        {
            AddChildren(
                Frequency = new SelectableRealAssignerControlData(),
                QFactor = new SelectableRealAssignerControlData(),
                Order = new LedSwitchAssignerControlViewModel(),
                Phase = new LedSwitchAssignerControlViewModel(),
                AllPassGraphControl = new AllPassGraphControlViewModel());
        }

        public EffectsRackType EffectType => EffectsRackType.AllPass;

        /// <summary>
        /// Frequency and Q are selectable data objects here, not the plain real controls used on
        /// the small screen.
        /// </summary>
        public SelectableRealAssignerControlData Frequency { get; private set; }

        public SelectableRealAssignerControlData QFactor { get; private set; }

        public LedSwitchAssignerControlViewModel Order { get; private set; }

        public LedSwitchAssignerControlViewModel Phase { get; private set; }

        public AllPassGraphControlViewModel AllPassGraphControl { get; private set; }

        #region ILoadsInAssignerScope implementation

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Phase binds to "AllPassPhase" here, while the small-screen view binds its phase
            // switch to "AllPassPhi"; order uses "AllPassOrder" in both.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { Frequency, "AllpassFrequency" },
                { QFactor, "AllpassQ" },
                { Order, "AllPassOrder" },
                { Phase, "AllPassPhase" }
            });

            assignerScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope>
            {
                { "AllPass.", AllPassGraphControl },
            });
        }

        #endregion
    }
}
