/*
 * Defines a balance control for a pan section on a -1 to 1 range, with the default value and
 * legends supplied by the caller. The constructor then builds a pan-style knob, a storage object
 * and a master-slave link grouping bound to this instance, and registers them with SetFunctions.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// A <see cref="RealGenericFunction"/> which represents the Balance.
    /// </summary>
    internal class WindowSettings : ConnectionQueue
    {
        public WindowSettings(string name, AssignerRegularity regularity, int regular, int index,
            PanSection panSection,
            PanParameter panParameter, RealValueEventArgs defaultValue, string[] legends)
            : base(panSection, panParameter, defaultValue, -1, 1, double.NaN, double.NaN)
        {
            var knob = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Pan, legends,
                this);
            GenericStorage genericStorage;
            // Storage follows the same product-family rule as the divergence control.
            if (!Options.Options.IsControlRoomCoreFamily)
                genericStorage = new OffsetRealSnapshotStorageGenericStorage(this,
                    panSection.AutoSection);
            else
                genericStorage = new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(knob, genericStorage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }
}
