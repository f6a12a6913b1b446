/*
 * Carries a single MeterEntry with an event; the entry is fixed at construction and exposed
 * read-only through Entry.
 */
using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{ 
    public class MeterEntryEventArgs : EventArgs
    {
        private readonly MeterEntry _entry;
        
        public MeterEntryEventArgs(MeterEntry entry)
        {
            _entry = entry;
        }

        public MeterEntry Entry
        {
            get { return _entry; }
        }
    }
}
