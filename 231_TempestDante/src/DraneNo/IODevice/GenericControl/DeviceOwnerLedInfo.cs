/*
 * Maps an ownership state, through an extension method, to a two-entry label array: a
 * four-character form first, then the full word.
 */
using System;
using PRIRORA.DraneNo.JalveVik.Ownership;

namespace DraneNo.IODevice.GenericControl
{
	static class DeviceOwnerLedInfo
	{
		/// <summary>
		/// Unowned and OtherOwns both return this same ownLabels array.
		/// </summary>
		static readonly string[]
			ownLabels = { "Own ", "Own" },
			takeLabels = { "Take", "Take" },
			releaseLabels = { "Rel ", "Release" },
			unownedLabels = ownLabels;

		public static string[] ToLabels(this OwnershipState state)
		{
			switch (state)
			{
				case OwnershipState.Unowned:
					return unownedLabels;
				case OwnershipState.OtherOwns:
					return ownLabels;
				case OwnershipState.BorrowedByMe:
					return takeLabels;
				case OwnershipState.OwnedByMe:
					return releaseLabels;
				default:
					throw new ArgumentOutOfRangeException();
			}
		} 
	}
}
