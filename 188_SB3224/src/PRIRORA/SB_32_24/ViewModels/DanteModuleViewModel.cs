/*
 * Represents one module slot with a scope `Number` and a single fitted-state LED control. The
 * control is created and registered as a child in the constructor. `DanteModulesViewModel` creates
 * these for every slot except slot 2 and sets `Number` through an object initializer.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    [ScopeNamePrefix("DanteModule.")]
    public class DanteModuleViewModel : ContainerViewModel, IDanteModuleVm
    {
        public DanteModuleViewModel()
        {
            AddChildren(IsFitted = new LedAssignerControlViewModel());
        }

        /// <summary>
        /// Stays 0 until a creator sets `Number`; `DanteModulesViewModel` assigns values starting
        /// at 1.
        /// </summary>
        private int number;

        /// <summary>
        /// The assignable scope number for this module slot
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int Number
        {
            get => number;
            set => number = value;
        }

        private LedAssignerControlViewModel isFitted;

        [AssignableControl("IsFitted", "SB_32_24.DanteModule.Fitted")]
        public LedAssignerControlViewModel IsFitted
        {
            get => isFitted;
            private set => isFitted = value;
        }
    }
}
