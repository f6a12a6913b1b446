/*
 * Lists nine ordinal positions, First to Ninth, with the default values zero to eight.
 */
namespace PRIRORA.UtilsLib
{
    public enum Slot
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
        Sixth,
        Seventh,
        Eighth,
        Ninth
    }
}
