/*
 * Read-only view of a sub-host id together with a slot's index and name.
 */
using PRIRORA.ConsoleIO;

namespace ConsoleIO
{
    internal interface ContextTable
    {
        SubHostID SubHostId { get; }
        int SlotIndex { get; }
        string SlotName { get; }
    }
}
