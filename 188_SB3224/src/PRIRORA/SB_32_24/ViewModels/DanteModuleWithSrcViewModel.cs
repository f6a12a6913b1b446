/*
 * Represents the module slot that also offers a switchable setting, so it exposes both a
 * fitted-state LED and a `SrcEnabled` LED switch. Both controls are created and registered as
 * children together in the constructor. It implements `IDanteModuleVm` as well as
 * `IDanteModuleWithSrcVm`, so `DanteModulesViewModel` can place it in the same collection as plain
 * modules, which it does only for slot number 2.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    [ScopeNamePrefix("DanteModuleWithSrc.")]
    public class DanteModuleWithSrcViewModel : ContainerViewModel, IDanteModuleWithSrcVm, IDanteModuleVm
    {
        public DanteModuleWithSrcViewModel()
        {
            AddChildren(IsFitted = new LedAssignerControlViewModel(),
                SrcEnabled = new LedSwitchAssignerControlViewModel());
        }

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

        /// <summary>
        /// This key differs from the plain module's fitted key, so each module type binds its
        /// fitted LED under its own name.
        /// </summary>
        [AssignableControl("IsFitted", "SB_32_24.DanteModuleSrc.Fitted")]
        public LedAssignerControlViewModel IsFitted
        {
            get => isFitted;
            private set => isFitted = value;
        }

        private LedSwitchAssignerControlViewModel srcEnabled;

        /// <summary>
        /// The switch is kept as a separate child so it can be assigned independently of the fitted
        /// LED.
        /// </summary>
        [AssignableControl("SrcEnabled", "SB_32_24.DanteModuleSrc.SrcEnabled")]
        public LedSwitchAssignerControlViewModel SrcEnabled
        {
            get => srcEnabled;
            private set => srcEnabled = value;
        }
    }
}
