using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// The timing setup of the bay's compressor or gate: attack, release and hold, bound under the
    /// processor's prefix ("CompAttack", "GateHold", ...) in the caller's scope.
    /// </summary>
    public class CompGateSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly string prefix;

        public CompGateSetupViewModel(CompGateSetupViewModelMode mode)
        {
            Mode = mode;
            prefix = mode == CompGateSetupViewModelMode.Gate ? "Gate" : "Comp";
            AddChildren(
                Attack = new RealAssignerControlViewModel(),
                Release = new RealAssignerControlViewModel(),
                Hold = new RealAssignerControlViewModel());
        }

        public CompGateSetupViewModelMode Mode { get; private set; }

        public RealAssignerControlViewModel Attack { get; private set; }

        public RealAssignerControlViewModel Release { get; private set; }

        public RealAssignerControlViewModel Hold { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Attack, prefix + "Attack" },
                { Release, prefix + "Release" },
                { Hold, prefix + "Hold" }
            });
        }
    }
}
