using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ViewModel.Auxes
{
    /// <summary>
    /// Table of thirty-six aux (or stem) sends plus a range label, all bound under this table's name prefix; the count is the one of 027's MasterDetailsTableViewModel (its copy for masters).
    /// Send n is bound at index n. Written from its callers (027's and this part's BusSendsViewModel): no file declares it.
    /// </summary>
    public class AuxDetailsTableViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        public const int AuxCount = 36;

        private readonly string namePrefix;

        public AuxDetailsTableViewModel(string namePrefix)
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
