/*
 * Creates one allocated-process view model and NumBands EQ band view models as children, then
 * binds them to assigner controls when given a scope: the process under an "EQ" extension of the
 * scope and the bands under a "Band" extension. The band set is fixed at construction and exposed
 * read-only.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.SmallScreen.Shared.Data.PathDetails.EqFilters;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.SmallScreen.Shared.Data
{
    public class EqViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int NumBands = 4;

        public EqViewModel()
        {
            AddChildren(Process = new AllocatedProcessVm());

            // Name tokens run from 1 rather than 0, so with NumBands = 4 the bands get tokens 1,
            // 2, 3 and 4.
            AddChildren(Bands = Enumerable.Range(start: 1, count: NumBands)
                .Select(nameToken => new EQBandViewModel(nameToken)).BuildReadOnlyObservableCollection());
        }

        public string ParametricEq6BandImage => "EQ\\Parametric\\P-EQ-6-57.png";
        public string ParametricEq10BandImage => "EQ\\Parametric\\P-EQ-10-57.png";
        public AllocatedProcessVm Process { get; private set; }

        public ReadOnlyObservableCollection<EQBandViewModel> Bands { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend("EQ").Load(Process);
            assignerScope.Extend("Band").Load(Bands);
        }
    }
}
