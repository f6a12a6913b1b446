using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all Gpio-related view models.
	/// This container holds all the members of the <see cref="IGpioVm" /> interface.
	/// </summary>
	/// <remarks>
	/// This class is a special container class that is tied into the GUI.  Because
	/// of this all of its properties and its children should be GUI data-bindable types
	/// crucially they should all issue <see cref="INotifyPropertyChanged.PropertyChanged" />
	/// as necessary.  Note that in addition to the data-bindable properties being exposed
	/// here there must also be properties on the model object the GUI is bound to.  For
	/// those properties please see the respective <see cref="IGpioVm" /> interface documentation.
	/// </remarks>
	public class GpioVm : ContainerViewModel, IGpioVm
	{
		/// <summary>
		/// Created once in the constructor and never replaced, so GpioAll always returns the same
		/// range.
		/// </summary>
		private readonly GpioRangeVm gpioRange;
		/// <summary>
		/// The LED starts lit through BoolLedState = true when the container is built.
		/// </summary>
		private LedSwitchAssignerControlViewModel fitted;

		/// <summary>
		/// Default GpioVm constructor.
		/// </summary>
		public GpioVm()
		{
			// container class, so need to tell ContainerViewModel all of its children ViewModels
			AddChildren( ( Fitted = new LedSwitchAssignerControlViewModel { BoolLedState = true } ), gpioRange = new GpioRangeVm() );
		}

		/// <summary><see cref="IGpioVm.GpioAll" /></summary>
		[AssignableComponent(@"IO")]
		public IGpioRangeVm GpioAll => gpioRange;

		/// <summary><see cref="IGpioVm.HasOwnership" /></summary>
		public bool HasOwnership => GpioAll.Gpos.Any( gpo => gpo is IOwnable );

		/// <summary>
		/// Only the constructor sets this, so bindings never see the instance change.
		/// </summary>
		public LedSwitchAssignerControlViewModel Fitted
		{
			get
			{
				return fitted;
				}
			private set
			{
				fitted = value;
				}
		}
	}
}
