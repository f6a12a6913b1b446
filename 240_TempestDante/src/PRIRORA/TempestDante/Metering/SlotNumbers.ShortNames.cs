/*
 * Sets the slot number range: allocation starts at 1, and IsValid accepts nonzero values up to
 * 8191.
 */
namespace PRIRORA.TempestDante.Metering
{
    internal static partial class SlotNumbers
    {
        public const int None = 0;
        public const int Maximum = 8191;

        public static int First()
        {
            return 1;
        }

        public static bool IsValid(this int number)
        {
            return number != 0 && number <= Maximum;
        }
    }
}
