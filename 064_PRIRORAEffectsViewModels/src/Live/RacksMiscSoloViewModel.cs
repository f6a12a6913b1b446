using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Live
{
    /// <summary>
    /// The misc solo switch of one effects rack (its regular, from 1). Written from its caller,
    /// 064's effect content, which makes one per rack and loads them in its scope.
    /// </summary>
    public class RacksMiscSoloViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly int rack;
        private readonly LedSwitchAssignerControlViewModel miscSolo;

        public RacksMiscSoloViewModel(int rack)
        {
            this.rack = rack;
            AddChildren(miscSolo = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel MiscSolo { get { return miscSolo; } }

        /// <summary>
        /// Builds the rack's switch ("RacksMiscSolo") at its own rack regular under the caller's name prefix.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            var rackScope = (AssignerScope)assignerScope.Clone();
            rackScope.Regularity = AssignerRegularity.PerRack;
            rackScope.Regular = rack;
            rackScope.BuildAssignerControl(miscSolo, "RacksMiscSolo");
        }
    }
}
