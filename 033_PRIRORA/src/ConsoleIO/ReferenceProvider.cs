/*
 * Contract exposing a slot's sub-host ID, index and name.
 */
using PRIRORA.ConsoleIO;

namespace ConsoleIO
{
    internal interface ReferenceProvider
    {

        SubHostID SubHostId { get; }

        int SlotIndex { get; }

        string SlotName { get; }
    }
}
