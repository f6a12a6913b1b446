using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// The bay's gate: threshold, range, knee, slope and the duck mode switch, bound by their
    /// console names ("GateThreshold", ..., "DuckMode") in the caller's scope.
    /// </summary>
    public class GateViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public GateViewModel()
        {
            AddChildren(
                Threshold = new RealAssignerControlViewModel(),
                Range = new RealAssignerControlViewModel(),
                Knee = new RealAssignerControlViewModel(),
                Slope = new RealAssignerControlViewModel(),
                DuckMode = new LedSwitchAssignerControlViewModel());
        }

        public RealAssignerControlViewModel Threshold { get; private set; }

        public RealAssignerControlViewModel Range { get; private set; }

        public RealAssignerControlViewModel Knee { get; private set; }

        public RealAssignerControlViewModel Slope { get; private set; }

        public LedSwitchAssignerControlViewModel DuckMode { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Threshold, "GateThreshold" },
                { Range, "GateRange" },
                { Knee, "GateKnee" },
                { Slope, "GateSlope" },
                { DuckMode, "DuckMode" }
            });
        }
    }
}
