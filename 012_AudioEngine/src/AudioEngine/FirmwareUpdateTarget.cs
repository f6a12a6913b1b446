/*
 * Firmware update targets; each lattice value is its counterpart plus 256, so Card041 0 becomes
 * 256.
 */
namespace AudioEngine
{
    internal enum FirmwareUpdateTarget
    {
        Card041 = 0,
        Card023First = 1,
        Card023Second = 2,
        Card053First = 3,
        Card053Second = 4,
        Card041Lattice = 256,
        Card023LatticeFirst = 257,
        Card023LatticeSecond = 258,
        Card053LatticeFirst = 259,
        Card053LatticeSecond = 260,
    }
}
