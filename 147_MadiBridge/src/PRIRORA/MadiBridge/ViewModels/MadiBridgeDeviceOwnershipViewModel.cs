using System.ComponentModel;
using MadiBridge.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all Device ownership-related view models.
	/// This container holds all the members of the <see cref="IOwnership" /> interface.
	/// </summary>
	/// <remarks>
	/// This class is a special container class that is tied into the GUI.  Because
	/// of this all of its properties and its children should be GUI data-bindable types
	/// crucially they should all issue <see cref="INotifyPropertyChanged.PropertyChanged" />
	/// as necessary.  Note that in addition to the data-bindable properties being exposed
	/// here there must also be properties on the model object the GUI is bound to.  For
	/// those properties please see the respective <see cref="IOwnership" /> interface documentation.
	/// </remarks>
	public sealed class MadiBridgeDeviceOwnershipViewModel : ContainerViewModel, IOwnership, IHasOwnershipGpos
	{
		/// <summary>
		/// The six fields below are each set once in the constructor and exposed through private
		/// setters.
		/// </summary>
		private LabelDisplayViewModel ownerName;
		private EnumAssignerControlViewModel<OwnershipState> localOwnership;
		private LedSwitchAssignerControlViewModel localOwnershipSwitch;
		/// <summary>
		/// The three bulk controls act on all of the device's outputs at once, which is why they
		/// belong to the device rather than to a single output.
		/// </summary>
		private LedSwitchAssignerControlViewModel ownAllUnownedGpos;
		private LedSwitchAssignerControlViewModel ownOrTakeAllGpos;
		private LedSwitchAssignerControlViewModel releaseAllOwnedGpos;

		/// <summary>
		/// MadiBridgeDeviceOwnershipViewModel constructor.
		/// </summary>
		public MadiBridgeDeviceOwnershipViewModel()
		{
			// Every control must be listed here to be tracked as a child; DeviceControl maps each
			// one to "MadiBridge.Device." followed by its control name.
			AddChildren( OwnerName = new LabelDisplayViewModel(),
			             LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
			             LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel(),
			             OwnAllUnownedGpos = new LedSwitchAssignerControlViewModel(),
			             OwnOrTakeAllGpos = new LedSwitchAssignerControlViewModel(),
			             ReleaseAllOwnedGpos = new LedSwitchAssignerControlViewModel() );
		}

		/// <summary><see cref="IOwnership.OwnerName" /></summary>
		[DeviceControl("OwnerName" )]
		public LabelDisplayViewModel OwnerName
		{
			get
			{
				return ownerName;
				}
			private set
			{
				ownerName = value;
			}
		}

		/// <summary><see cref="IOwnership.LocalOwnership" /></summary>
		[DeviceControl("LocalOwnership" )]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
		{
			get
			{
				return localOwnership;
				}
			private set
			{
				localOwnership = value;
				}
		}

		/// <summary><see cref="IOwnership.LocalOwnershipSwitch" /></summary>
		[DeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch" )]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
		{
			get
			{
				return localOwnershipSwitch;
				}
			private set
			{
				localOwnershipSwitch = value;
				}
		}

		/// <summary><see cref="IHasOwnershipGpos.OwnAllUnownedGpos" /></summary>
		[DeviceControl("OwnAllUnownedGpos" )]
		public LedSwitchAssignerControlViewModel OwnAllUnownedGpos
		{
			get
			{
				return ownAllUnownedGpos;
				}
			private set
			{
				ownAllUnownedGpos = value;
				}
		}

		/// <summary><see cref="IHasOwnershipGpos.OwnOrTakeAllGpos" /></summary>
		[DeviceControl("OwnOrTakeAllGpos" )]
		public LedSwitchAssignerControlViewModel OwnOrTakeAllGpos
		{
			get
			{
				return ownOrTakeAllGpos;
				}
			private set
			{
				ownOrTakeAllGpos = value;
				}
		}

		/// <summary><see cref="IHasOwnershipGpos.ReleaseAllOwnedGpos" /></summary>
		[DeviceControl("ReleaseAllOwnedGpos" )]
		public LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos
		{
			get
			{
				return releaseAllOwnedGpos;
				}
			private set
			{
				releaseAllOwnedGpos = value;
				}
		}
	}
}
