/*
 * Maps each ownership state to a pair of label strings whose first entries are all four characters
 * long.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
	internal static class ContextTreePartitionOptions
	{
		private static readonly string[] OwnedLabels = { "Own ", "Own" };

		private static readonly string[] TakeLabels = { "Take", "Take" };

		private static readonly string[] ReleaseLabels = { "Rel ", "Release" };

		/// <summary>
		/// Unowned and Owned return the same array instance.
		/// </summary>
		private static readonly string[] UnownedLabels = OwnedLabels;

		/// <summary>
		/// Shared static arrays are returned, so any change a caller makes to one shows up for
		/// every later caller.
		/// </summary>
		public static string[] DisconnectBitmap(this OwnershipState state)
		{
			switch (state)
			{
				case OwnershipState.Unowned:
					return UnownedLabels;
				case OwnershipState.Owned:
					return OwnedLabels;
				case OwnershipState.Own:
					return TakeLabels;
				case OwnershipState.Release:
					return ReleaseLabels;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
