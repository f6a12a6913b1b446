using MadiBridge.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all Gpi-related view models.
	/// This container holds all the members of the <see cref="IGpiVm" /> interface.
	/// </summary>
	/// <remarks>
	/// This class is a special container class that is tied into the GUI.  Because
	/// of this all of its properties and its children should be GUI data-bindable types
	/// crucially they should all issue <see cref="INotifyPropertyChanged.PropertyChanged" />
	/// as necessary.  Note that in addition to the data-bindable properties being exposed
	/// here there must also be properties on the model object the GUI is bound to.  For
	/// those properties please see the respective <see cref="IGpiVm" /> interface documentation.
	/// </remarks>
	[ScopeNamePrefix("Input.")]
	public class GpiVm : ContainerViewModel, IGpiVm
	{
		/// <summary>
		/// Used as the scope index, so each input's assigner scope is named from this number under
		/// the "Input." prefix.
		/// </summary>
		private int gpiNumber;
		/// <summary>
		/// Set once in the constructor through the private setter; the property is bound under the
		/// control name "State".
		/// </summary>
		private LedSwitchAssignerControlViewModel gpInput;

		/// <summary>
		/// Default GpiVm constructor.
		/// </summary>
		public GpiVm()
		{
			// container class, so need to tell ContainerViewModel all of its children ViewModels
			AddChildren( GpInput = new LedSwitchAssignerControlViewModel() );
		}

		/// <summary><see cref="IGpiVm.GpiNumber" /></summary>
		[ScopeIndexSpecifierProperty]
		public int GpiNumber
		{
			// Plain field access with no change notification, so the number must be set at
			// creation, as the object initializer in GpioRangeVm does, before anything binds to
			// it.
			get
			{
					return gpiNumber;
				}
			set
			{
					gpiNumber = value;
				}
		}

		/// <summary><see cref="IGpiVm.GpInput" /></summary>
		[GpiControl( @"State" )]
		public LedSwitchAssignerControlViewModel GpInput
		{
			get
			{
				return gpInput;
				}
			private set
			{
				gpInput = value;
				}
		}
	}
}
