using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Live
{
    /// <summary>
    /// The misc solo switch of one effects rack (its number, from 1). Written from its caller,
    /// 064's effect content, which makes one per rack and loads them in its scope; 109's FX strip
    /// controls name the switch "MiscFXSolo" and the rack number.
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

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(miscSolo, "MiscFXSolo" + rack);
        }
    }
}
