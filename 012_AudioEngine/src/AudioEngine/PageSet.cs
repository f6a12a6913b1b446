/*
 * Identifies the card slot targeted by an upgrade, with values 0 to 4 in declaration order.
 */
namespace AudioEngine
{
    internal enum PageSet
    {
        card041,
        local023,
        external023,
        card053A,
        card053B
    }
}
