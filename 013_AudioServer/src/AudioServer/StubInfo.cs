/*
 * An enum function holding a NoteValue for a ConfigQueue. It is stored in snapshots under the
 * queue's AutoSection and linked between master and slave. Each hardware update asks the queue to
 * act.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class StubInfo :
        EnumGenericFunction<NoteValue>
    {
        public StubInfo(string name, AssignerRegularity regularity, int regular, int instance, ConfigQueue queue, NoteValue defaultNote)
            : base(EnumValueEventArgs<NoteValue>.GetEnumValueEventArgs(defaultNote))
        {
            this.queue = queue;
            SetFunctions(new EnumGenericAssignerFunction<NoteValue>(name, regularity, regular, instance, noteAssignerNames, this, DisplayAs.DisplayAsInt),
                         new SnapshotStorageGenericStorage(this, queue.HideDevice.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // Every change calls FormatControl on the queue first and then ToggleDomain.
            queue.FormatControl();
            queue.ToggleDomain();
        }

        private static readonly string[] noteAssignerNames = { "Note" };

        private readonly ConfigQueue queue;
    }
}
