/*
 * Builds a bipolar pan level control for a pan section parameter chosen by the caller. The base
 * converter gets range -1 to 1, with both remaining limits NaN. Input comes from a knob assigner
 * shown as PanLeftRight, scaled display-to-output and always linked relatively. Storage depends on
 * the product family, and grouping links the value to a master/slave group.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
        /// <summary>
        /// Used for input/output panners level control.
        /// </summary>
        internal class AspectLayout : ConnectionConverter {
            public AspectLayout(String name, AssignerRegularity regularity, int index, int subIndex,
                                 PanSection panSection, PanParameter panParameter,
                                 RealValueEventArgs defaultValue, string[] legends)
                : base(panSection, panParameter, defaultValue, -1, 1, double.NaN, double.NaN) {
                //map paneraw to panner level
                var gcf = new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.PanLeftRight,
                                                          legends, this,
                                                          false, ScaleType.DisplayToOutput, double.NaN, double.NaN, 1, DisplayUnits.Unitless,
                                                          KnobGenericAssignerFunction.LinkBehaviour.AlwaysRelative, false, false);

                GenericStorage storage;
                // Outside the control-room core family, values go to offset snapshot storage bound
                // to the section's automation section; inside it, they are saved as memento file
                // storage in the Pan category.
                if (!Options.Options.IsControlRoomCoreFamily) {
                    storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
                }
                else {
                    storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Pan);
                }

                // Assigner, storage and grouping are handed over in one call; each was built with
                // this instance as its owner.
                SetFunctions(gcf, storage,
                              new LinkToMasterSlaveGenericGrouping(this));
            }
        }
}
