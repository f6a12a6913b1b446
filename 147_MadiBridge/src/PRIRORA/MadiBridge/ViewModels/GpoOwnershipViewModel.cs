using MadiBridge.ViewModels;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all ownership-related view models.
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
	public sealed class GpoOwnershipViewModel : ContainerViewModel, IOwnership
	{
		/// <summary>
		/// The three fields below are each set once in the constructor and stay fixed afterwards.
		/// </summary>
		private LabelDisplayViewModel ownerName;
		private EnumAssignerControlViewModel<OwnershipState> localOwnership;
		private LedSwitchAssignerControlViewModel localOwnershipSwitch;

		/// <summary>
		/// Default GpoOwnershipViewModel constructor.
		/// </summary>
		public GpoOwnershipViewModel()
		{
			// Every child must be passed to AddChildren, or the container does not track it; a new
			// control added to this class needs the same.
			AddChildren( OwnerName = new LabelDisplayViewModel(),
			             LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
			             LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel() );
		}

		/// <summary><see cref="IOwnership.OwnerName" /></summary>
		[GpoControl( @"OwnerName" )]
		public LabelDisplayViewModel OwnerName
		{
			get
			{
				return ownerName;
				}
			// Private so the bound instance cannot be swapped after the constructor has registered
			// it as a child.
			private set
			{
				ownerName = value;
			}
		}

		/// <summary><see cref="IOwnership.LocalOwnership" /></summary>
		[GpoControl( @"LocalOwnership" )]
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
		[GpoControl( @"LocalOwnershipSwitch", @"LocalOwnership.Switch" )]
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
	}
}
