/*
 * Wraps an integer into the inclusive range from min to max.
 */
namespace PRIRORA.UtilsLib {

    public static class RangeHelper {

        public static int Wrap(int value, int min, int max) {
            var modulus = max - min + 1;
            // A value below min is first raised by whole multiples of the range so that % works on
            // a non-negative number: Wrap(-1, 0, 9) adds 10 once and returns 9.
            if (value < min) value += modulus * ((min - value) / modulus + 1);
            return min + (value - min) % modulus;
        }
    }
}
