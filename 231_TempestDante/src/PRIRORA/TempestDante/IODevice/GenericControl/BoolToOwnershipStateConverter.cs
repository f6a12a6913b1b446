using System;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Converter between Boolean values and <see cref="OwnershipState"/> values.
	/// </summary>
	public class BoolToOwnershipStateConverter : IConvertsBoolToEnum<OwnershipState>
	{
		#region Private Constructor

		private BoolToOwnershipStateConverter()
		{
		}

		#endregion

		#region Public Static Instance

		/// <summary>
		/// <see cref="BoolToOwnershipStateConverter"/> singleton instance.
		/// </summary>
		public static readonly BoolToOwnershipStateConverter Instance = new BoolToOwnershipStateConverter();

		#endregion

		#region Public Methods

		/// <summary>
		/// Converts the supplied <see cref="OwnershipState"/> value to a Boolean value.
		/// </summary>
		/// <param name="ownershipState">The value to convert.</param>
		/// <returns>The Boolean value equal to the supplied <see cref="OwnershipState"/> value.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="ownershipState"/> 
		/// lies outside the range from <see cref="OwnershipState.ClaimedRemotely"/> 
		/// to <see cref="OwnershipState.ClaimedLocally"/>.</exception>
		public bool ToBool(OwnershipState ownershipState)
		{
			// Only ClaimedLocally maps to true; any other state in range reads as false, so a
			// device claimed by anyone else shows as off.
			switch (ownershipState)
			{
				case OwnershipState.LocalHost:
				{
					return true;
				}
				case OwnershipState.OtherHost:
				{
					return false;
				}
				default:
				{
					// Values from Unknown up to, but not including, LocalHost are treated as not
					// claimed locally rather than rejected; this depends on the declared order of
					// the enum members.
					if (ownershipState >= OwnershipState.Unknown && ownershipState < OwnershipState.LocalHost)
					{
						return false;
					}
					// Values below Unknown, and any other value not handled above, are rejected.
					throw new ArgumentOutOfRangeException("ownershipState");
				}
			}
		}

		/// <summary>
		/// Converts the supplied Boolean value to a <see cref="OwnershipState"/> value.
		/// </summary>
		/// <param name="status">The value to convert.</param>
		/// <returns>The <see cref="OwnershipState"/> value equal to the supplied Boolean value.</returns>
		public OwnershipState ToEnum(bool status)
		{
			// Only the two end states are produced, so ToEnum(ToBool(x)) returns ClaimedRemotely
			// for any intermediate state.
			return status ? OwnershipState.LocalHost : OwnershipState.OtherHost;
		}

		#endregion
	}
}
