namespace PRIRORA.UtilsLib
{
    public static class RangeHelper
    {
        /// <summary>
        /// Maps any value into the inclusive range min to max cyclically; max must be at least min.
        /// </summary>
        public static int Wrap(int value, int min, int max)
        {
            // rotate value within min->max range
            // e.g. value = 250, min = -100, max = 90
            var range = max - min + 1; // 191
            if(value < min)
            {
                // Lifts values below min above it first, because % keeps the sign of a negative
                // left operand.
                value += range * ((min - value) / range + 1);
            }

            // result is (250 + 100) mod 191 = 159 + min = 59
            return min + (value - min) % range;
        }
    }
}
