/*
 * Builds four band label displays and a three-switch filter-type selector, then binds them when
 * LoadInScope is called: the selector binds under the "FilterType." extension of the given scope,
 * and each label binds under its own indexed copy of that scope.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails.EqFilters
{
    public class EqFilterTypeVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int NumBands = 4;

        public EqFilterTypeVm()
        {
            AddChildren(Labels = System.Linq.Enumerable.Range(1, NumBands).Select(number => new LabelDisplayViewModel()).BuildReadOnlyObservableCollection());
            AddChildren(FilterTypes = new AutoIndexedMultiSwitchViewModel { NumSwitches = 3 });
        }

        private const int NumFilterTypeValues = 3;

        public ReadOnlyObservableCollection<LabelDisplayViewModel> Labels { get; private set; }
        public AutoIndexedMultiSwitchViewModel FilterTypes { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend("FilterType.").Load(FilterTypes);
            for (int i = 0; i < NumBands; i++)
            {
                // Each band gets a new scope copied from the parent with Index set to 1 through 4,
                // so the four labels share the name "Label" and the "FilterType." prefix but are
                // told apart by index.
                new AssignerScope(assignerScope) { Index = i + 1 }.Extend("FilterType.").BuildAssignerControl(Labels[i], "Label");
                Labels[i].MaxLabelLength = 6;
            }
        }
    }
}
