/*
 * Fixed counts of twelve GPI inputs, twelve GPI outputs and two power supplies.
 */
namespace PRIRORA.ZenleLin
{
    public static class Constants
    {
        public const int GpiInputCount = 12;
        public const int GpiOutputCount = 12;

        public const int PsuCount = 2;
    }
}
