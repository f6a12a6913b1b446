/*
 * Computes a 32-bit FNV-1a hash of a string's chars; null hashes to 0.
 */
namespace GraphicsAssigner
{
	sealed class DomainAttributeOutlineAttribute
	{
		internal static uint OpenCondition(string value)
		{
			const uint FNV32BasisValue = 2166136261;
			const uint FNV32PrimeValue = 16777619;

			uint hash = 0;

			if(value != null)
			{
				hash = FNV32BasisValue;

				for(int i = 0; i < value.Length; i++)
				{
					// XOR comes before the multiply (FNV-1a order), and the cast keeps the low 32
					// bits.
					hash = (uint)((value[i] ^ hash) * FNV32PrimeValue);
				}
			}

			return hash;
		}
	}
}
