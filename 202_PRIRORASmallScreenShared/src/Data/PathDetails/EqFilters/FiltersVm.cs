/*
 * View model that holds an allocated-process child and two filter bands. LoadInScope loads each of
 * them into its own extension of the given scope, under "Filters", "HPF" and "LPF".
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails.EqFilters
{
    public class FiltersVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public FiltersVm()
        {
            AddChildren(
                Process = new AllocatedProcessVm(),
                HighPass = new FilterBandVm(),
                LowPass = new FilterBandVm());
        }

        public AllocatedProcessVm Process { get; private set; }
        public FilterBandVm HighPass { get; private set; }
        public FilterBandVm LowPass { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each Extend call starts from the original assignerScope, so the three prefixes are
            // siblings rather than nested.
            assignerScope.Extend("Filters").Load(Process);
            assignerScope.Extend("HPF").Load(HighPass);
            assignerScope.Extend("LPF").Load(LowPass);
        }
    }
}
