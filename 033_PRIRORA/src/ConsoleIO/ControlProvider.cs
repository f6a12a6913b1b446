/*
 * Read-only contract naming a slot by sub-host ID, index and name.
 */
using PRIRORA.ConsoleIO;

namespace ConsoleIO
{
    interface ControlProvider
    {
        SubHostID SubHostId { get; }
        int SlotIndex { get; }
        string SlotName { get; }
    }
}
