/*
 * Provides the abstract view model shared by stage box models. The constructor builds fixed sets
 * of fans, PSUs and temperature sensors, then creates each device control and registers every one
 * as a child. Attributes on the properties give each component or control the name the assigner
 * uses, and Regular gives the device a 1-based number. The second namespace declares attribute
 * classes that each add a category prefix of the form "DanteStageBox.<category>." to a function
 * name.
 */
using System;
using System.Collections.ObjectModel;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public abstract class StageBoxVm : DanteDeviceViewModel, IOwnable, IHasChannels, IHasGpio, IHasFans, IHasPsus, IHasTemperatureSensors, IHasAutoPad, IHasOperatingLevel, IHasRecalibrateAll, IHasDeviceProtect, IResettable
    {
        /// <summary>
        /// Only the channel view model depends on the input and output counts; the fan, PSU and
        /// sensor counts are the same for every subclass.
        /// </summary>
        protected StageBoxVm(int numInputs, int numOutputs)
        {
            // BuildCollection is given a count and a factory; each factory stores the n it
            // receives as the item's Number.
            Fans = BuildCollection(2,
                n => new FanViewModel
                {
                    Number = n
                });
            Psus = BuildCollection(2,
                n => new PsuViewModel
                {
                    Number = n
                });
            TemperatureSensors = BuildCollection(7,
                n => new TemperatureSensorViewModel
                {
                    Number = n
                });

            AddChildren(Fans);
            AddChildren(Psus);
            AddChildren(TemperatureSensors);

            // Each argument assigns a property and passes the same instance on. Interface-typed
            // properties are cast back with "as", so each registered child is the object just
            // stored.
            AddChildren(
                StageBoxSync = new LedSwitchAssignerControlViewModel(),
                (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel,
                AutoPadEnable = new LedSwitchAssignerControlViewModel(),
                RecalibrateAll = new LedSwitchAssignerControlViewModel(),
                (Ownership = new DeviceOwnershipViewModel()) as DeviceOwnershipViewModel,
                (Channels = new ChannelsVm(numInputs, numOutputs)) as ChannelsVm,
                (Gpio = new GpioVm()) as GpioVm,
                DeviceProtectMode = new LedAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Regular is Index plus one, e.g. Index 0 gives 1; the attribute marks it as the scope's
        /// regular specifier.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular
        {
            get { return Index + 1; }
        }

        /// <summary>
        /// The component name "StatusSync" differs from the property name; the assigner sees the
        /// attribute's name.
        /// </summary>
        [AssignableComponent("StatusSync")]
        public LedSwitchAssignerControlViewModel StageBoxSync { get; private set; }

        [AssignableComponent("OperatingLevel")]
        public IOperatingLevel OperatingLevel { get; private set; }

        /// <summary>
        /// This attribute turns "AutoPadEnable" into the function name
        /// "DanteStageBox.Device.AutoPadEnable".
        /// </summary>
        [AssignableStageBoxDeviceControlAttribute("AutoPadEnable")]
        public LedSwitchAssignerControlViewModel AutoPadEnable { get; private set; }

        [AssignableStageBoxDeviceControlAttribute("RecalibrateAll")]
        public LedSwitchAssignerControlViewModel RecalibrateAll { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableComponent("Fans")]
        public ReadOnlyObservableCollection<FanViewModel> Fans { get; private set; }

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; private set; }

        [AssignableComponent("Channels")]
        public IChannelsVm Channels { get; private set; }

        [AssignableComponent("GPIO")]
        public IGpioVm Gpio { get; private set; }

        /// <summary>
        /// This is a plain LED control, unlike the LED-switch type of the other device controls.
        /// </summary>
        [AssignableStageBoxDeviceControlAttribute("DeviceProtect")]
        public LedAssignerControlViewModel DeviceProtectMode { get; private set; }

        [AssignableStageBoxDeviceControlAttribute("DeviceReset")]
        public LedSwitchAssignerControlViewModel Reset { get; private set; }
    }
}

namespace DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// Each attribute below follows the same pattern: the two-argument form prefixes the name with
    /// its category, and the one-argument form uses the binding as the name.
    /// </summary>
    internal class AssignableAnalogueInputControlAttribute : AssignableControlAttribute
    {
        public AssignableAnalogueInputControlAttribute(string binding, string name) : base(binding, $"DanteStageBox.AnalogueInput.{name}")
        {
        }

        public AssignableAnalogueInputControlAttribute(string binding) : this(binding, binding)
        {
        }
    }

    internal class AssignableAnalogueOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableAnalogueOutputControlAttribute(string binding, string name) : base(binding, $"DanteStageBox.AnalogueOutput.{name}")
        {
        }

        public AssignableAnalogueOutputControlAttribute(string binding) : this(binding, binding)
        {
        }
    }

    internal sealed class AssignableCompensatedAnalogueInputControlAttribute : AssignableControlAttribute
    {
        public AssignableCompensatedAnalogueInputControlAttribute(string binding, string name) : base(binding, $"DanteStageBox.CompensatedAnalogueInput.{name}")
        {
        }

        public AssignableCompensatedAnalogueInputControlAttribute(string binding) : this(binding, binding)
        {
        }
    }

    /// <summary>
    /// This builds the same "DanteStageBox.Device." prefix as
    /// AssignableStageBoxDeviceControlAttribute. StageBoxVm's device controls are marked with that
    /// attribute, not this one.
    /// </summary>
    internal sealed class AssignableDeviceControlAttribute : AssignableControlAttribute
    {
        public AssignableDeviceControlAttribute(string binding, string name) : base(binding, $"DanteStageBox.Device.{name}")
        {
        }

        public AssignableDeviceControlAttribute(string binding) : this(binding, binding)
        {
        }
    }

    internal class AssignableStageBoxDeviceControlAttribute : AssignableControlAttribute
    {
        public AssignableStageBoxDeviceControlAttribute(string binding, string name) : base(binding, $"DanteStageBox.Device.{name}")
        {
        }

        public AssignableStageBoxDeviceControlAttribute(string binding) : this(binding, binding)
        {
        }
    }
}
