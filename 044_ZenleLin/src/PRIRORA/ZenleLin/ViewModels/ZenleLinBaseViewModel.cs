using ZenleLin.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System;
using System.Collections.ObjectModel;

namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// Shared base for both device models; subclasses add only their scope attributes, so every
    /// control and child shown here exists identically on each model.
    /// </summary>
    public abstract class ZenleLinBaseViewModel : DanteDeviceViewModel, IHasGpio, IHasPsus, IHasOwnershipGpos, IResettable
    {
        protected ZenleLinBaseViewModel()
        {
            // The local keeps the concrete GpioVm so it can be registered as a child, since the
            // Gpio property is typed only as the interface.
            var gpio = new GpioVm();
            Gpio = gpio;
            // Each control is registered as a child as it is assigned, so a control added here
            // must also be listed in this array or it is left out of the child tree.
            AddChildren(new ViewModel[]
            {
                gpio,
                OwnAllUnownedGpos = new LedSwitchAssignerControlViewModel(),
                OwnOrTakeAllGpos = new LedSwitchAssignerControlViewModel(),
                ReleaseAllOwnedGpos = new LedSwitchAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel(),
            });
            // Two supplies numbered by the callback argument; PSUs are added after GPIO and the
            // command controls, which fixes their order among the children.
            AddChildren(Psus = BuildCollection(2, p => new PsuViewModel {Number = p}));
        }

        /// <summary>
        /// The regular number of this device.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        /// <summary>
        /// The power supplies located in this device.
        /// </summary>
        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

        /// <summary>
        /// The GPIO pins controller of this device.
        /// </summary>
        [AssignableComponent("GPIO")]
        public IGpioVm Gpio { get; private set; }

        /// <summary>
        /// Causes this device to take local ownership of all unowned GPOs.
        /// </summary>
        [BuilderDriveConverter("OwnAllUnownedGpos")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedGpos { get; private set; }

        /// <summary>
        /// Causes this device to take local ownership of all GPOs, overriding any other owning devices on the network.
        /// </summary>
        [BuilderDriveConverter("OwnOrTakeAllGpos")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllGpos { get; private set; }

        /// <summary>
        /// Causes this device to release all owned GPOs.
        /// </summary>
        [BuilderDriveConverter("ReleaseAllOwnedGpos")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos { get; private set; }

        /// <summary>
        /// A control for how other devices in the logical device scope should interact when there is a reset on this unit, i.e. whether other devices should perform a gpio reset in reaction to this unit being reset.
        /// </summary>
        [AssignableControl("DeviceReset", null)]
        public LedSwitchAssignerControlViewModel Reset { get; private set; }
    }
}
