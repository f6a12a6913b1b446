/*
 * Models one general-purpose output pin with an LED switch for its state and a nested ownership
 * container; being IOwnable makes GpioVm.HasOwnership report true.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.ZenleLin.ViewModels.Annotations;

namespace PRIRORA.ZenleLin.ViewModels
{
    [ScopeNamePrefix("Output.")]
    public class GpoVm : ContainerViewModel, IGpoVm, IOwnable
    {
        public GpoVm()
        {
            AddChildren(GpOutput = new LedSwitchAssignerControlViewModel());
            AddChildren(ownership = new GpoOwnershipViewModel());
        }
        [ScopeIndexSpecifierProperty]
        public int GpoNumber { get; set; }

        /// <inheritdoc/>
        [AssignableGpioOutputControl("State")]
        public LedSwitchAssignerControlViewModel GpOutput { get; private set; }

        /// <inheritdoc/>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership => ownership;

        /// <summary>
        /// Assigned in the constructor through AddChildren, so Ownership never returns null after
        /// construction.
        /// </summary>
        private readonly GpoOwnershipViewModel ownership;
    }
}
