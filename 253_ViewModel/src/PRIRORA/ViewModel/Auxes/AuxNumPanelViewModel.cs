using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ViewModel.Auxes
{
    /// <summary>
    /// A strip's panel of eight aux (or stem) sends and the panel's name, bound under this panel's
    /// name prefix; send n is bound at index n.
    /// </summary>
    public class AuxNumPanelViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        public const int AuxCount = 8;

        private readonly string namePrefix;

        public AuxNumPanelViewModel(string namePrefix)
        {
            this.namePrefix = namePrefix;
            AddChildren(PanelName = new LabelDisplayViewModel());
            AddChildren(Auxes = Enumerable.Range(1, AuxCount).Select(index => new BusDetailsViewModel()).ToList());
        }

        public LabelDisplayViewModel PanelName { get; private set; }

        public List<BusDetailsViewModel> Auxes { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var childScope = assignerScope.Extend(namePrefix))
            {
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { PanelName, "PanelName" } });

                var auxIndex = 1;
                foreach (var aux in Auxes)
                {
                    childScope.Index = auxIndex;
                    childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {
                        { aux.Select, "SelectButton" },
                        { aux.InOut, "InOutButton" },
                        { aux.Name, "Name" }
                    });
                    auxIndex++;
                }
            }
        }
    }
}
