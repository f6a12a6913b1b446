/*
 * Represents one general-purpose output, exposing its state control and its own ownership controls
 * under an "Output." scope.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using System.ComponentModel;

    using PRIRORA.DanteStageBoxGUI.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    #endregion

    [ScopeNamePrefix("Output.")]
    public class GpoVm : ContainerViewModel, IGpoVm, INotifyPropertyChanged, IOwnable
    {
        /// <summary>
        /// Held as the concrete type and returned through Ownership as IOwnership.
        /// </summary>
        private readonly GpoOwnershipViewModel nodeAvailable;

        public GpoVm()
        {
            this.AddChildren(this.GpOutput = new LedSwitchAssignerControlViewModel(), this.nodeAvailable = new GpoOwnershipViewModel());
        }

        /// <summary>
        /// GpioRangeVm sets this from 1 to 4, and it serves as the index within the output scope.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int GpoNumber { get; set; }

        [AssignableGpiOutputControl("State")]
        public LedSwitchAssignerControlViewModel GpOutput { get; private set; }

        /// <summary>
        /// Returns the same instance that was registered as a child in the constructor.
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership => this.nodeAvailable;
    }
}
