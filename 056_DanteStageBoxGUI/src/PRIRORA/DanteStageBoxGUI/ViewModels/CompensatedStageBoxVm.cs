/*
 * Defines the abstract base view model for compensated stage boxes: it builds and registers the
 * fixed monitoring parts (fans, power supplies, temperature sensors) and the operating-level,
 * auto-pad, ownership and channel components. Each part is created once in the constructor, added
 * as a child, and then exposed through read-only properties whose attributes publish it to the
 * assigner. Derived classes supply only the input count, which is passed to the channel set.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    using System.ComponentModel;

    using global::DanteStageBoxGUI.ViewModels;

    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    public abstract class CompensatedStageBoxVm : DanteDeviceViewModel, IOwnable, INotifyPropertyChanged, IHasChannels, IHasFans, IHasPsus, IHasTemperatureSensors, IHasAutoPad, IHasOperatingLevel
    {
        protected CompensatedStageBoxVm(int numInputs)
        {
            // Counts are fixed here at two fans, two PSUs and seven temperature sensors, and each
            // item gets its number from the factory argument.
            this.Fans = BuildCollection(2, n => new FanViewModel() { Number = n });
            this.Psus = BuildCollection(2, n => new PsuViewModel() { Number = n });
            this.TemperatureSensors = BuildCollection(7, n => new TemperatureSensorViewModel() { Number = n });

            this.AddChildren(this.Fans);
            this.AddChildren(this.Psus);
            this.AddChildren(this.TemperatureSensors);

            // An assignment expression has the property's interface type, so each `as` turns it
            // back into the concrete type AddChildren is given; the auto-pad control needs no cast
            // because its property is already concrete.
            this.AddChildren((this.OperatingLevel = new CompensatedOperatingLevelViewModel()) as CompensatedOperatingLevelViewModel, this.AutoPadEnable = new LedSwitchAssignerControlViewModel(), (this.Ownership = new CompensatedDeviceOwnershipViewModel()) as CompensatedDeviceOwnershipViewModel, (this.Channels = new CompensatedChannelsVm(numInputs)) as CompensatedChannelsVm);
        }

        /// <summary>
        /// Gives a one-based number from the inherited Index, for example Index 0 yields Regular 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => this.Index + 1;

        [AssignableComponent(nameof(OperatingLevel))]
        public IOperatingLevel OperatingLevel { get; private set; }

        [AssignableDeviceControl(nameof(AutoPadEnable))]
        public LedSwitchAssignerControlViewModel AutoPadEnable { get; private set; }

        [AssignableComponent(nameof(Ownership))]
        public IOwnership Ownership { get; private set; }

        [AssignableComponent(nameof(Fans))]
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<FanViewModel> Fans { get; private set; }

        /// <summary>
        /// This name and "Temperatures" are literals, so unlike the nameof entries they stay the
        /// same if the properties are renamed.
        /// </summary>
        [AssignableComponent("PSUs")]
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

        [AssignableComponent("Temperatures")]
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors
        {
            get;
            private set;
        }

        [AssignableComponent(nameof(Channels))]
        public IChannelsVm Channels { get; private set; }
    }
}
