namespace PRIRORA.UtilsLib.Maths
{
    /// <summary>
    /// Modular arithmetic helpers.
    /// </summary>
    public static class ModMathsUtils
    {
        /// <summary>
        /// The remainder of value / modulus, brought into [0, modulus) for a positive modulus:
        /// PositiveMod(-90, 360) is 270, where -90 % 360 is -90.
        /// </summary>
        public static double PositiveMod(double value, double modulus)
        {
            double remainder = value % modulus;
            return remainder < 0 ? remainder + modulus : remainder;
        }
    }
}
