/*
 * Builds the view model for an A32 device. The constructor creates two PSU entries, one
 * temperature sensor, an operating level, ownership and an analogue channel set. It registers each
 * of them as a child and exposes them as assignable components.
 */
using System;
using System.Collections.ObjectModel;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.A32.ViewModels
{
    [DeviceClassification("A32", false)]
    [ScopeNamePrefix("NetIoA32.")]
    [ScopeRegularity((AssignerRegularity)47)]
    public class A32_ViewModel : MixedFormatStageBoxViewModel, IOwnable, IHasPsus, IHasOperatingLevel, IHasChannels
    {
        /// <summary>
        /// Delegates to the private constructor with both counts set to 32 and syncObjectLength
        /// left false.
        /// </summary>
        public A32_ViewModel() : this(32, 32)
        {

        }

        /// <summary>
        /// The properties have private setters and are assigned only here, so they never change
        /// after construction.
        /// </summary>
        private A32_ViewModel(ushort nameToken, ushort reasonCount, bool syncObjectLength = false)
        {
            Psus = BuildCollection(2, number =>
                new PsuViewModel
                {
                    Number = number,
                });

            TemperatureSensors = BuildCollection(1, number =>
                new TemperatureSensorViewModel
                {
                    Number = number,
                });

            AddChildren(Psus);
            AddChildren(TemperatureSensors);

            // The locals keep the concrete instances, because the properties are typed as
            // interfaces, and AddChildren below receives those same objects.
            var operatingLevel = new OperatingLevelViewModel();
            OperatingLevel = operatingLevel;
            var ownership = new DeviceOwnershipWithChannelsViewModel();
            Ownership = ownership;
            // Forwards both counts and the flag, and passes null as the third argument.
            var channels = new AnalogueChannelsViewModel(nameToken, reasonCount, null, syncObjectLength);
            Channels = channels;

            AddChildren(operatingLevel, ownership, channels);
        }

        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("OperatingLevel")]
        public IOperatingLevel OperatingLevel { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableComponent("Channels")]
        public IChannelsVm Channels { get; private set; }

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

        [AssignableComponent("Temperatures")]
        public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; private set; }
    }
}
