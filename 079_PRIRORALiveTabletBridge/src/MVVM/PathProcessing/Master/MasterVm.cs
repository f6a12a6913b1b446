/*
 * Builds a panel view model holding two numbered lists of master detail view models, regular and
 * dry. The constructor registers both lists as children. On Load they are bound through assigner
 * scopes rooted per channel. OptionalInstancePrefix is read only when Load creates the root scope,
 * so it must be set before Load.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Master
{
    public class MasterVm : SelectablePanelViewModel
    {
        public ObservableCollection<MasterDetailsViewModel> Masters { get; private set; }

        public int MasterCount => AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerMaster);

        public ObservableCollection<MasterDetailsViewModel> DryMasters { get; private set; }

        public int DryMastersCount => 6;

        public string OptionalInstancePrefix { get; set; }

        public MasterVm()
        {
            // Numbers run from 1, so a per-master count of 4 gives masters 1 to 4, while the dry
            // list is numbered 1 to 6 separately, so the numbers of the two lists overlap.
            AddChildren(Masters = new ObservableCollection<MasterDetailsViewModel>(
                Enumerable.Range(1, MasterCount).Select(n => new MasterDetailsViewModel { Number = n })
                ));

            AddChildren(DryMasters = new ObservableCollection<MasterDetailsViewModel>(
                Enumerable.Range(1, DryMastersCount).Select(n => new MasterDetailsViewModel { Number = n })
                ));
        }

        public override void Load()
        {
            // Base loading finishes before either list is loaded into a scope.
            base.Load();

            var rootScope = new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 1, Index = 0, NamePrefix = OptionalInstancePrefix };
            rootScope.Load(Masters);
            // The dry list is loaded under a scope extended with "Dry" rather than the root
            // itself.
            rootScope.Extend("Dry").Load(DryMasters);
        }
    }
}
