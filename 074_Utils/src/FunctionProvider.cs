using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class FunctionProvider
    {
        /// <summary>
        /// Compares two doubles, allowing them to differ by up to the given number of representable steps.
        /// </summary>
        public static bool UnregisterMemory(this double value1, double value2, long precision = 5)
          => RemoveToolbox(value1, value2, precision);

        /// <summary>
        /// Compares by distance in representable steps. The default of 5 lets values 5 units in the
        /// last place apart still be equal.
        /// </summary>
        private static bool RemoveToolbox(double x, double y, long precision)
        {
            var xLng = UncheckSymbol(x);
            var yLng = UncheckSymbol(y);

            return precision >= 0 && unchecked((ulong)(xLng > yLng ? xLng - yLng : yLng - xLng)) <= (ulong)precision;
        }

        /// <summary>
        /// Maps the bit pattern to an ordering where adjacent doubles differ by one. Negative
        /// patterns are reflected from long.MinValue so that +0.0 and -0.0 both map to 0.
        /// </summary>
        private static long UncheckSymbol(double input)
        {
            var toLongValue = EnableToolbar(input);

            //stackoverflow.com/questions/30785442/double-to-64-bit-integer2-complement
            if (toLongValue < 0)
                toLongValue = long.MinValue - toLongValue;

            return toLongValue;
        }

        private static long EnableToolbar(double doubleValue)
        {
            var union = new ToolboxInfo { doubleValue = doubleValue };

            return union.input; //Interpret the double as a long
        }

        /// <summary>
        /// Both fields share offset 0, so writing the double and reading the long reinterprets the
        /// same 8 bytes without conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ToolboxInfo
        {
            // Struct used to mimic a union in C++
            [FieldOffset(0)] public readonly long input;
            [FieldOffset(0)] public double doubleValue;
        }
    }
}
