/*
 * Gives named integer memory offsets, which the parameter mappings pass as register addresses when
 * creating memory words.
 */
namespace PRIRORA.IOCard
{
    internal enum Offsets : int
    {
        Register0 = 0,
        Register2 = 2,
        Register18 = 18,
        /// <summary>
        /// Offsets 34 to 38 hold the five converter parameters that the mappings link to memory.
        /// </summary>
        PhantomPower = 34,
        Attention = 35,
        Pad = 36,
        HpfIn = 37,
        Limiter = 38,
        Register49 = 49,
        Register50 = 50,
        Register51 = 51,
        Register52 = 52,
        Register53 = 53,
        Register54 = 54
    }
}
