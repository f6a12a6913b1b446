/*
 * Represents one general-purpose input, whose single state control is published to the assigner
 * under an "Input." scope.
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

    [ScopeNamePrefix("Input.")]
    public class GpiVm : ContainerViewModel, IGpiVm, INotifyPropertyChanged
    {
        public GpiVm()
        {
            this.AddChildren(this.GpInput = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// GpioRangeVm sets this from 1 to 4, and it serves as the index within the input scope.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int GpiNumber { get; set; }

        [AssignableGpiInputControl("State")]
        public LedSwitchAssignerControlViewModel GpInput { get; private set; }
    }
}
