/*
 * Builds the collection of module slots numbered from 1 to `moduleCount`, exposes it read-only as
 * `Modules`, and registers every slot as a child. Slot 2 gets the variant with an extra switch and
 * all other slots get the plain module.
 */
using System.Collections.ObjectModel;
using System.Linq;

using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    public class DanteModulesViewModel : ContainerViewModel, IDanteModulesVm
    {
        public DanteModulesViewModel(int moduleCount = 0)
        {

            // For example, `moduleCount` 3 yields a plain module 1, a with-switch module 2 and a
            // plain module 3. The default of 0 yields an empty collection and no children.
            var modules = new ObservableCollection<IDanteModuleVm>(Enumerable.Range(1, moduleCount).Select(
                number => (IDanteModuleVm)(number == 2
                    ? new DanteModuleWithSrcViewModel { Number = number }
                    : new DanteModuleViewModel { Number = number })));


            // The wrapper shares the same instances that are added as children below.
            Modules = new ReadOnlyObservableCollection<IDanteModuleVm>(modules);

            AddChildren(modules.Cast<ViewModel>());
        }

        private ReadOnlyObservableCollection<IDanteModuleVm> moduleCollection;

        [AssignableComponent("Modules")]

        public ReadOnlyObservableCollection<IDanteModuleVm> Modules
        {
            get => moduleCollection;
            private set => moduleCollection = value;
        }
    }
}
