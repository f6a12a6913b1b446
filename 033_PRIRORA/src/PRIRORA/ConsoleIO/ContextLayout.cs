/*
 * Describes a slot by its sub-host ID, index and name.
 */
namespace PRIRORA.ConsoleIO
{
    interface ContextLayout
    {
        SubHostID SubHostId { get; }
        int SlotIndex { get; }
        string SlotName { get; }
    }
}
