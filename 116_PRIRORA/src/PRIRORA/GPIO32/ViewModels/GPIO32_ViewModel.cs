/*
 * Builds the view model for a GPIO device with 32 inputs and 32 outputs, on top of the
 * mixed-format stage box model. The constructor creates two PSU entries, one temperature sensor,
 * an ownership model with GPOs and a GPIO model, and registers each of them as children. Each is
 * exposed through a property marked as an assignable component, and Regular turns the zero-based
 * Index into a one-based number.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.GPIO32.ViewModels
{
	[ScopeNamePrefix("NetIoGPIO32.")]
	[ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
	[DeviceClassification("GPIO32", false)]
	public class GPIO32_ViewModel : MixedFormatStageBoxViewModel, IOwnable, INotifyPropertyChanged, IHasPsus, IHasGpio
	{
		/// <summary>
		/// The public constructor fixes both counts at 32, and only the private one takes them as
		/// parameters.
		/// </summary>
		public GPIO32_ViewModel() : this(32, 32) { }
		private GPIO32_ViewModel(UInt16 inputCount, UInt16 outputCount)
		{
			Psus = BuildCollection(2, (int number) => new PsuViewModel { Number = number });
			TemperatureSensors = BuildCollection(1, (int number) => new TemperatureSensorViewModel { Number = number });

			AddChildren(Psus);
			AddChildren(TemperatureSensors);

			var ownership = new DeviceOwnershipWithGposViewModel();
			var gpio = new GpioViewModel(inputCount, outputCount, true);
			Ownership = ownership;
			Gpio = gpio;
			AddChildren(ownership, gpio);
		}

		[ScopeRegularSpecifierProperty]
		public int Regular => (Index + 1);

		[AssignableComponent("Ownership")]
		public IOwnership Ownership { get; private set; }

		[AssignableComponent("GPIO")]
		public IGpioVm Gpio { get; private set; }

		[AssignableComponent("PSUs")]
		public ReadOnlyObservableCollection<PsuViewModel> Psus { get; private set; }

		[AssignableComponent("Temperatures")]
		public ReadOnlyObservableCollection<TemperatureSensorViewModel> TemperatureSensors { get; private set; }
	}
}
