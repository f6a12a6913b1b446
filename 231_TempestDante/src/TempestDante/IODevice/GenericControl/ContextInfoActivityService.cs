/*
 * Maps an ownership state to a pair of labels. Untaken and TakingOwn both give the Own labels, and
 * an undefined value throws.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
	internal static class ContextInfoActivityService
	{
		/// <summary>
		/// Each pair holds a four-character short form and then a longer form. The arrays are
		/// shared, so a caller that changes one alters every later result.
		/// </summary>
		private static readonly string[] OwnLabels = {"Own ", "Own"};

		private static readonly string[] TakeLabels = {"Take", "Take"};

		private static readonly string[] ReleaseLabels = {"Rel ", "Release"};

		private static readonly string[] DefaultLabels = OwnLabels;

		public static string[] IncreaseAction(this OwnershipState state) => state switch
		{
			OwnershipState.Untaken    => DefaultLabels,
			OwnershipState.TakingOwn  => OwnLabels,
			OwnershipState.Owned      => TakeLabels,
			OwnershipState.Releasing  => ReleaseLabels,
			_                         => throw new ArgumentOutOfRangeException(),
		};
	}
}
