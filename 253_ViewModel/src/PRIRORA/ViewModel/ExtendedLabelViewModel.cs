using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// One extended label: its border, its name and its two label values, each an assigner
    /// control built in the scope of the label's strip.
    /// </summary>
    public class ExtendedLabelViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ExtendedLabelViewModel()
        {
            AddChildren(
                Border = new RealAssignerControlViewModel(),
                LabelName = new LabelDisplayViewModel(),
                LabelValue1 = new LabelDisplayViewModel(),
                LabelValue2 = new LabelDisplayViewModel());
        }

        public RealAssignerControlViewModel Border { get; }

        public LabelDisplayViewModel LabelName { get; }

        public LabelDisplayViewModel LabelValue1 { get; }

        public LabelDisplayViewModel LabelValue2 { get; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Border, "ExtendedLabelBorder" },
                { LabelName, "ExtendedLabelName" },
                { LabelValue1, "ExtendedLabelValue1" },
                { LabelValue2, "ExtendedLabelValue2" }
            });
        }
    }
}
