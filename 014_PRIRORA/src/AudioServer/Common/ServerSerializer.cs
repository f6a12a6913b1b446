/*
 * Builds a bipolar pan knob with range -1 to 1 for a parameter, default and legends given by the
 * caller. Input comes from an always-relative knob assigner scaled display-to-output. The value is
 * stored as offset snapshots outside the control-room core family and as Pan file storage inside
 * it, and linked through a master/slave grouping. It matches the level control in AspectLayout
 * except for its PanRawLeftRight display.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common {
    internal class ServerSerializer : ConnectionConverter {
        public ServerSerializer(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection, PanParameter panParameter,
            RealValueEventArgs defaultValue, string[] legends)
            : base(panSection, panParameter, defaultValue, -1.0, 1.0, double.NaN, double.NaN) {

            //map paneraw to panner level
            var gcf = new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.PanRawLeftRight, legends, this,
                false, ScaleType.DisplayToOutput, double.NaN, double.NaN, 1.0, DisplayUnits.Unitless, KnobGenericAssignerFunction.LinkBehaviour.AlwaysRelative, false, false);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily) {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Pan);
            }

            this.SetFunctions(gcf, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }
}
