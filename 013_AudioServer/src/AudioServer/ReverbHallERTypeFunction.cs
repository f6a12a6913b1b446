/*
 * Exposes the hall early-reflection type as an enumerated control over ReverbHallERType,
 * defaulting to RecordingRoom. The constructor wires an assigner showing the single legend "Type",
 * snapshot storage in the processor's AutoSection, and master/slave grouping. When the base class
 * asks for a hardware update, the current value is traced and the owning Stub's JoinQueue is
 * called.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class ReverbHallERTypeFunction : EnumGenericFunction<ReverbHallERType>
    {
        private Stub owner;
        /// <summary>
        /// Static and shared by every instance, so each one starts at RecordingRoom.
        /// </summary>
        private static readonly EnumValueEventArgs<ReverbHallERType> defaultValue = EnumValueEventArgs<ReverbHallERType>.GetEnumValueEventArgs(ReverbHallERType.RecordingRoom); // Hard Coded DefaultMagic Number
        private const ReverbHallERType defaultType = ReverbHallERType.RecordingRoom;
        private static readonly string[] legends = new[] { "Type" };

        public ReverbHallERTypeFunction(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, null, false)
        {
            this.owner = processor;
            // Enum values use plain snapshot storage and link-to-master grouping, not the offset
            // variants the real-valued hall controls use, since an offset has no meaning for an
            // enumeration.
            this.SetFunctions(new EnumGenericAssignerFunction<ReverbHallERType>(name, regularity, channel, index, legends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, processor.AutoSection, null), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallERTypeFunction: Update Hardware called with value {0}", this.CurrentEnumValue.EnumValue);
            this.owner.JoinQueue();
        }
    }
}
