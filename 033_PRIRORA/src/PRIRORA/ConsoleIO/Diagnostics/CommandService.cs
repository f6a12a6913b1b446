/*
 * Declares three read-only properties: a SubHostID, an integer slot index and a slot name.
 */
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.ConsoleIO.Diagnostics
{
    internal interface CommandService
    {
        SubHostID SubHostId
        {
            get;
        }

        int SlotIndex
        {
            get;
        }

        string SlotName
        {
            get;
        }
    }
}
