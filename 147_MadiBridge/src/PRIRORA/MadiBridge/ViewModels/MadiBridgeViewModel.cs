using System;
using System.Collections.ObjectModel;
using System.Linq;
using MadiBridge.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all Dante View Models.
	/// This container holds all members of the <see cref="IDanteDeviceViewModel"/> interface, and all members of
	/// the <see cref="IDanteDeviceOwnership"/> interface.
	/// </summary>
	/// <remarks>
	/// This class is a special container class that is tied into the GUI.  Because
	/// of this all of its properties and its children should be GUI data-bindable types
	/// crucially they should all issue <see cref="INotifyPropertyChanged.PropertyChanged"/> 
	/// as necessary.  Note that in addition to the data-bindable properties being exposed
	/// here there must also be a properties on the model object the GUI is bound to.  For 
	/// those properties please see the respective <see cref="IDanteDeviceViewModel"/> and 
	/// <see cref="IDanteDeviceOwnership"/> interface documentation.
	/// </remarks>
	[ ScopeNamePrefix( @"NetIoMadiBridge." )]
	[ DeviceClassification( "MADI Bridge", false ) ]
	[ ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
	public sealed class MadiBridgeViewModel : DanteDeviceViewModel, IOwnable, IHasGpio, IHasPsus, IResettable
	{
		/// <summary>
		/// Holds exactly two power-supply models, numbered by BuildCollection.
		/// </summary>
		private ReadOnlyObservableCollection<PsuViewModel> psus;
		private IGpioVm gpio;
		private IOwnership ownership;
		private LedSwitchAssignerControlViewModel reset;

		/// <summary>
		/// Default DanteDeviceViewModel constructor.
		/// </summary>
		public MadiBridgeViewModel()
		{
			// The casts give AddChildren the concrete types while the properties keep their
			// interface types.
			AddChildren( ( Gpio = new GpioVm() ) as GpioVm,
			             ( Ownership = new MadiBridgeDeviceOwnershipViewModel() ) as MadiBridgeDeviceOwnershipViewModel,
			             Reset = new LedSwitchAssignerControlViewModel() );


			// container class, so need to tell ContainerViewModel all of its children ViewModels
			AddChildren( ( Psus = BuildCollection<PsuViewModel>( 2, number => new PsuViewModel{Number = number} ) ).Cast<PsuViewModel>() );
		}


		/// <summary>
		/// The value 0-63 product classification results in all viewModels atop
		/// the scope index to be non assigner capable.  The actual scope index values
		/// should be assigned through the viewModels's mother domain object and are
		/// inherited from <see cref="IDanteDeviceViewModel.Index"/>.
		/// </summary>
		/// <remarks>
		/// In C++, there existed a ScopeIndexOffset variable that
		/// had to be manually offset by the corresponding value.  Due to the improved
		/// way in which the scope regularity now works, this offsetting is no longer
		/// necessary and has been permanently removed.  The product classification
		/// remains unmodified.
		/// </remarks>
		[ ScopeRegularSpecifierProperty ]
		public int Regular => Index + 1;

		/// <summary>Collection of PsuViewModels.</summary>
		[AssignableComponent("PSUs")]
		public ReadOnlyObservableCollection<PsuViewModel> Psus
		{
			get
			{
				return psus;
			}
			private set
			{
				psus = value;
			}
		}

		/// <summary><see cref="IHasGpio.Gpio"/></summary>
		[AssignableComponent("GPIO")]
		public IGpioVm Gpio
		{
			get
			{
				return gpio;
			}
			private set
			{
				gpio = value;
			}
		}

		/// <summary><see cref="IOwnable.Ownership"/></summary>
		[AssignableComponent("Ownership")]
		public IOwnership Ownership
		{
			get
			{
				return ownership;
			}
			private set
			{
				ownership = value;
			}
		}

		/// <summary><see cref="IResettable.Reset"/></summary>
		[DeviceControl("DeviceReset")]
		public LedSwitchAssignerControlViewModel Reset
		{
			get
			{
				return reset;
				}
			private set
			{
				reset = value;
				}
		}
	}
}
