/*
 * A device-level ownership group of three controls, created and registered as children in the
 * constructor. These are a display label for the owner name, an enum control over OwnershipState
 * for local ownership, and an LED switch for local ownership. The class is sealed and has no
 * further logic.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
	/// <inheritdoc />
	public sealed class CompensatedDeviceOwnershipViewModel
		: ContainerViewModel
		, IOwnership
	{		
		/// <inheritdoc />
		[AssignableControl("OwnerName", "SB_32_24.DeviceB.OwnerName")]
		public LabelDisplayViewModel OwnerName
		{
			get { return ownerName; }
			private set { ownerName = value; }
		}
		private LabelDisplayViewModel ownerName;

		/// <inheritdoc />
		[AssignableControl("LocalOwnership", "SB_32_24.DeviceB.LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
		{
			get { return localOwnership; }
			private set { localOwnership = value; }
		}
		private EnumAssignerControlViewModel<OwnershipState> localOwnership;

		/// <inheritdoc />
		[AssignableControl("LocalOwnershipSwitch", "SB_32_24.DeviceB.LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
		{
			get { return localOwnershipSwitch; }
			private set { localOwnershipSwitch = value; }
		}
		private LedSwitchAssignerControlViewModel localOwnershipSwitch;

		/// <summary>
		/// Constructs an instance of <see cref="CompensatedDeviceOwnershipViewModel"/>.
		/// </summary>
		public CompensatedDeviceOwnershipViewModel()
		{
			// Assigning inside the argument list stores and registers each control in one step.
			AddChildren(OwnerName = new LabelDisplayViewModel(),
						LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
						LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
		}
	}
}
