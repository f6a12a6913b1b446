using MadiBridge.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Container class for all Gpo-related view models.
	/// This container holds all the members of the <see cref="IGpoVm" /> interface.
	/// </summary>
	/// <remarks>
	/// This class is a special container class that is tied into the GUI.  Because
	/// of this all of its properties and its children should be GUI data-bindable types
	/// crucially they should all issue <see cref="INotifyPropertyChanged.PropertyChanged" />
	/// as necessary.  Note that in addition to the data-bindable properties being exposed
	/// here there must also be properties on the model object the GUI is bound to.  For
	/// those properties please see the respective <see cref="IGpoVm" /> interface documentation.
	/// </remarks>
	[ScopeNamePrefix("Output.")]
	public class GpoVm : ContainerViewModel, IGpoVm, IOwnable
	{
		/// <summary>
		/// Readonly and exposed only through Ownership, so every output keeps one ownership model
		/// for its whole life.
		/// </summary>
		private readonly GpoOwnershipViewModel ownership;
		/// <summary>
		/// Used as the scope index under the "Output." prefix, set once by the object initializer
		/// in GpioRangeVm.
		/// </summary>
		private int gpoNumber;
		/// <summary>
		/// Bound under "State", which GpoControl turns into "MadiBridge.GpioOutput.State".
		/// </summary>
		private LedSwitchAssignerControlViewModel gpOutput;

		/// <summary>
		/// Default GpoVm constructor
		/// </summary>
		public GpoVm()
		{
			// container class, so need to tell ContainerViewModel all of its children ViewModels
			AddChildren( GpOutput = new LedSwitchAssignerControlViewModel(),
			             ownership = new GpoOwnershipViewModel() );
		}

		/// <summary><see cref="IGpoVm.GpoNumber"/></summary>
		[ScopeIndexSpecifierProperty]
		public int GpoNumber
		{
			get
			{
				return gpoNumber;
				}
			// No change notification is raised, so changing the number after binding is not
			// reflected in the scope.
			set
			{
				gpoNumber = value;
				}
		}

		/// <summary><see cref="IGpoVm.GpOutput"/></summary>
		[GpoControl( @"State" )]
		public LedSwitchAssignerControlViewModel GpOutput
		{
			get
			{
				return gpOutput;
				}
			private set
			{
				gpOutput = value;
				}
		}

		/// <summary><see cref="IGpoVm.Ownership"/></summary>
		[AssignableComponent( @"Ownership" )]
		public IOwnership Ownership => ownership;
	}
}
