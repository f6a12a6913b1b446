/*
 * Slot numbers count up from 1. IsValid rejects zero and anything above Max.
 */
namespace TempestDante.Metering
{
    static class SlotNumbers
    {
        public const int None = 0;
        public const int Max = 8191;
        public static int First() => None + 1;
        public static bool IsValid(this int number) => number != None && number <= Max;
    }
}
