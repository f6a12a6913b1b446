/*
 * Extension helpers that set, clear and test the VirtualTieLines bit in a domain's Layers flags
 * without touching any other bit, plus a helper that turns a two-item tuple into a sequence.
 */
namespace DualDomainRouting
{
	internal static class VirtualTieLinesLayerExtensions
	{
		public static void AddToVirtualTieLinesLayer(this PRIRORA.SolraLor.Domains.Domain domain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(domain != null, "domain != null");
			domain.Layers |= PRIRORA.SolraLor.Layers.VirtualTieLines;
		}

		public static void RemoveFromVirtualTieLinesLayer(this PRIRORA.SolraLor.Domains.Domain domain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(domain != null, "domain != null");
			// ANDing with the complement clears only this bit, so clearing a domain that is not in
			// the layer changes nothing.
			domain.Layers &= ~PRIRORA.SolraLor.Layers.VirtualTieLines;
		}

		public static bool IsInVirtualTieLinesLayer(this PRIRORA.SolraLor.Domains.Domain domain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(domain != null, "domain != null");
			return PRIRORA.SolraLor.FlagsExtensions.HasBitFlag(domain.Layers, PRIRORA.SolraLor.Layers.VirtualTieLines);
		}

		public static bool IsNotInVirtualTieLinesLayer(this PRIRORA.SolraLor.Domains.Domain domain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(domain != null, "domain != null");
			return !PRIRORA.SolraLor.FlagsExtensions.HasBitFlag(domain.Layers, PRIRORA.SolraLor.Layers.VirtualTieLines);
		}

		public static System.Collections.Generic.IEnumerable<T> ToEnumerable<T>(this System.Tuple<T, T> tuple)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(tuple != null, "tuple != null");
			// Because this is an iterator, the assert runs only when enumeration starts, not when
			// ToEnumerable is called. Item1 is yielded first, then Item2.
			yield return tuple.Item1;
			yield return tuple.Item2;
		}
	}
}
