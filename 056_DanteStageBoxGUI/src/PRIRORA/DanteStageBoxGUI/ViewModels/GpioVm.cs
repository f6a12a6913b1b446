/*
 * Wraps one GpioRangeVm together with a "fitted" LED switch, publishing the range to the assigner
 * as "IO".
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using System.ComponentModel;
    using System.Linq;

    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    #endregion

    public class GpioVm : ContainerViewModel, IGpioVm, INotifyPropertyChanged
    {
        private readonly GpioRangeVm gpis;

        public GpioVm()
        {
            // Fitted starts with its LED state set to true.
            this.AddChildren(this.gpis = new GpioRangeVm(), this.Fitted = new LedSwitchAssignerControlViewModel { BoolLedState = true });
        }

        [AssignableComponent("IO")]
        public IGpioRangeVm GpioAll => this.gpis;

        /// <summary>
        /// The range always holds four GpoVm objects, and each implements IOwnable, so this is
        /// true.
        /// </summary>
        public bool HasOwnership => this.GpioAll.Gpos.Any(x => x is IOwnable);

        public LedSwitchAssignerControlViewModel Fitted { get; private set; }
    }
}
