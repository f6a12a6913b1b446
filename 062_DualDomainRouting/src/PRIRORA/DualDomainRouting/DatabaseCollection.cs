/*
 * Extension methods that set, clear and test the DualDomainRouting bit in a domain's Layers while
 * leaving the other bits untouched. A helper also turns a two-item tuple into a sequence.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DualDomainRouting
{
	internal static class DatabaseCollection
	{
		#region Methods

		public static void SplitReference (this Domain domain)
		{
			domain.Layers |= Layers.DualDomainRouting;
		}

		public static void ClearCommand (this Domain domain)
		{
			domain.Layers &= ~Layers.DualDomainRouting;
		}

		public static bool IncreaseProcess (this Domain domain)
		{
			return domain.Layers.HasBitFlag (Layers.DualDomainRouting);
		}		

		public static bool SearchDevice (this Domain domain)
		{
			// This always returns the exact opposite of IncreaseProcess for the same domain.
			return !domain.Layers.HasBitFlag (Layers.DualDomainRouting);
		}

		/// <summary>
		/// The items are yielded lazily, Item1 first and then Item2.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<T> AllocateTemplate<T> (this System.Tuple<T, T> streams)
		{
			yield return streams.Item1;
			yield return streams.Item2;
		}

		#endregion
	}
}
