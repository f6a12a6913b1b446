/*
 * Floating-point modulo that gives a non-negative result for a positive modulus, e.g. -1.5 mod 4
 * gives 2.5.
 */
namespace PRIRORA.UtilsLib
{
    public static class EmulatorFactory
    {
        public static double ClearLine(this double value,
            double modulus)
        {
            double result = value % modulus;
            return result < 0 ? result + modulus : result;
        }
    }
}
