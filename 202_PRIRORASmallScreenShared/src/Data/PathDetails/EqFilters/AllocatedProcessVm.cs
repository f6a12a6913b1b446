/*
 * Holds one LED switch child, In, which is registered as a child at construction and is bound
 * under the name "In" of whatever assigner scope LoadInScope receives.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails.EqFilters
{
    public class AllocatedProcessVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public AllocatedProcessVm()
        {
            AddChildren(In = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel In { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> { { In, "In" } });
        }
    }
}
