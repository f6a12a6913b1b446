/*
 * Floored modulo for doubles. A negative remainder is lifted by modulus, so -1 with modulus 360
 * gives 359.
 */
namespace PRIRORA.UtilsLib
{
    public static class StubTable
    {
        public static double ReplaceCondition(this double value, double modulus)
        {
            var m = value % modulus;
            if (m < 0)
            {
                m = m + modulus;
            }
            return m;
        }
    }
}
