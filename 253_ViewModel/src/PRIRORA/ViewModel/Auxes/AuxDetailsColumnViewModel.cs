using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ViewModel.Auxes
{
    /// <summary>
    /// Column of twelve aux (or stem) sends plus a range label, all bound under this column's name prefix; the count is the one 027's MasterDetailsColumnViewModel (its copy for masters) names AuxCount.
    /// Send n is bound at index n. Written from its callers (027's and this part's BusSendsViewModel): no file declares it.
    /// </summary>
    public class AuxDetailsColumnViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        public const int AuxCount = 12;

        private readonly string namePrefix;

        public AuxDetailsColumnViewModel(string namePrefix)
        {
            this.namePrefix = namePrefix;
            AddChildren(DetailsRange = new LabelDisplayViewModel());
            AddChildren(Auxes = Enumerable.Range(1, AuxCount).Select(index => new BusDetailsViewModel()).ToList());
        }

        public LabelDisplayViewModel DetailsRange { get; private set; }

        public List<BusDetailsViewModel> Auxes { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var childScope = assignerScope.Extend(namePrefix))
            {
                childScope.BuildAssignerControl(DetailsRange, "DetailsRange");

                var auxIndex = 1;
                foreach (var aux in Auxes)
                {
                    childScope.Index = auxIndex;
                    childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        { aux.Select, "SelectButton" },
                        { aux.InOut, "InOutButton" },
                        { aux.Name, "Name" },
                        { aux.Label, "FormatName" }
                    });
                    auxIndex++;
                }
            }
        }
    }
}
