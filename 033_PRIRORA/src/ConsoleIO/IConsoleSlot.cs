/*
 * Describes a console slot by its sub-host id, slot index and name.
 */
using System;
using PRIRORA.ConsoleIO;

namespace ConsoleIO
{
    interface IConsoleSlot
    {
        SubHostID SubHostId {get;}
        Int32		 SlotIndex {get;}

        string SlotName {get;}
    }
}
