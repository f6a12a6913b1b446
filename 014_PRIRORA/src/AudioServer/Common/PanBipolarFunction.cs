/*
 * Builds a real-valued pan control with a range of -1 to 1. It wires the control to three parts: a
 * knob assigner shown as a width, a storage chosen by product family, and a link-to master/slave
 * grouping. The caller supplies the name, parameter, initial value and legends.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    internal class PanBipolarFunction : PanningRealGenericFunction
    {
        public PanBipolarFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection, PanParameter panParameter, RealValueEventArgs initValue, string[] legends)
            : base(panSection, panParameter, initValue, -1, 1)
        {
            var generic = new KnobGenericAssignerFunction(name, regularity, regular, functionNumber, DisplayAs.Width, legends, this);
            GenericStorage track;
            // Outside the control-room core family, the value is kept with an offset in the pan
            // section's automation snapshots. Inside that family, it is kept in a simple memento
            // file.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                track = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                track = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Simple, false);
            }

            SetFunctions(generic, track, new LinkToMasterSlaveGenericGrouping(this));
        }
    }
}
