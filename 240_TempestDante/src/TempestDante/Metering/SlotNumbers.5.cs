/*
 * Defines the slot number range: 0 means none, and valid numbers are nonzero and at most Max,
 * which is 8191.
 */
using System.CodeDom.Compiler;

namespace TempestDante.Metering
{
    internal static class SlotNumbers
    {
        public const int None = 0;
        public const int Max = (1 << 13) - 1;

        public static int FirstNumber() => 1;


        public static bool IsValid(this int number)
        {
            return number != None && number <= Max;
        }
    };
}
