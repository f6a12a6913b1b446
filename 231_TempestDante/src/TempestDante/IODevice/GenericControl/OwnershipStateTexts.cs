/*
 * Maps each ownership state to a pair of display texts. Index 0 holds a four-character form and
 * index 1 a longer form.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
	internal static class OwnershipStateTexts
    {
		private static readonly string[] ownedText = { "Own ", "Own" };
		private static readonly string[] takeText = { "Take", "Take" };
		private static readonly string[] releaseText = { "Rel ", "Release" };
		/// <summary>
		/// LocalOwnership reuses the Owned array instance, so both states show identical texts, and
		/// callers must not modify the returned arrays.
		/// </summary>
		private static readonly string[] localOwnershipText = ownedText;
		
		public static string[] ToDisplayTexts(this OwnershipState state)
		{
			switch(state)
			{
				case OwnershipState.LocalOwnership: return localOwnershipText;
				case OwnershipState.Owned: return ownedText;
				case OwnershipState.ReservedForTaking: return takeText;
				case OwnershipState.ReservedForReleasing: return releaseText;
				// Any state other than the four handled above throws.
				default: throw new ArgumentOutOfRangeException();
			}
		}
	}
}
