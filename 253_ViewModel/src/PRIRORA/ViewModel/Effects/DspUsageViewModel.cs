/*
 * Pairs a numeric DSP usage bar with its text label. LoadInScope binds them to "DspUsageBar" and
 * "DspUsageLabel" directly in the given scope without extending its prefix. The names therefore
 * resolve relative to whatever scope the parent passes in.
 */
namespace PRIRORA.ViewModel.Effects
{
    using UIFramework;
    using UIFramework.Assigner;

    public class DspUsageViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly RealAssignerControlViewModel value;
        private readonly LabelDisplayViewModel displayString;

        public DspUsageViewModel()
        {
            AddChildren(new ViewModel[] { value = new RealAssignerControlViewModel(),
                                          displayString = new LabelDisplayViewModel() });
        }

        public RealAssignerControlViewModel Value { get { return value; } }

        public LabelDisplayViewModel DisplayString { get { return displayString; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { Value, "DspUsageBar" },
                { DisplayString, "DspUsageLabel" }
            });
        }
    }
}
