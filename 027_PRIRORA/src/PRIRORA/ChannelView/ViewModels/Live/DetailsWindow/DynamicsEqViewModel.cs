using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// The bay's dynamics side-chain filters: the compressor's and the gate's high- and low-pass
    /// frequencies and their filter switches, bound by their console names ("CompHPF", ...) in the
    /// caller's scope.
    /// </summary>
    public class DynamicsEqViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DynamicsEqViewModel()
        {
            AddChildren(
                CompFilters = new LedSwitchAssignerControlViewModel(),
                CompHpf = new RealAssignerControlViewModel(),
                CompLpf = new RealAssignerControlViewModel(),
                GateFilters = new LedSwitchAssignerControlViewModel(),
                GateHpf = new RealAssignerControlViewModel(),
                GateLpf = new RealAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel CompFilters { get; private set; }

        public RealAssignerControlViewModel CompHpf { get; private set; }

        public RealAssignerControlViewModel CompLpf { get; private set; }

        public LedSwitchAssignerControlViewModel GateFilters { get; private set; }

        public RealAssignerControlViewModel GateHpf { get; private set; }

        public RealAssignerControlViewModel GateLpf { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { CompFilters, "CompFilters" },
                { CompHpf, "CompHPF" },
                { CompLpf, "CompLPF" },
                { GateFilters, "GateFilters" },
                { GateHpf, "GateHPF" },
                { GateLpf, "GateLPF" }
            });
        }
    }
}
