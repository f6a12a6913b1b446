/*
 * Builds the divergence knob for a pan section, with range 0 to 100 and both remaining limits NaN.
 * The caller's parameter selects both the default and the legends: FrontRearDivergence uses the
 * front/rear divergence pair, and any other parameter uses the plain divergence pair. A knob
 * assigner shown as PanLevel feeds the converter. Storage follows the product family, and grouping
 * links the value to a master/slave group.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer.Common {
        /// <summary>
        /// Used for input/output panners knob level control.
        /// </summary>
        internal class FileLayout : ConnectionConverter {
            /// <summary>
            /// Both defaults are 0, held as separate objects, one per divergence kind.
            /// </summary>
            private static readonly RealValueEventArgs divergenceDefault = new RealValueEventArgs(0);
            private static readonly RealValueEventArgs frontRearDivergenceDefault = new RealValueEventArgs(0);

            public FileLayout(String name, AssignerRegularity regularity, int index, int subIndex,
                               PanSection panSection, PanParameter panParameter)
                : base(panSection, panParameter, panParameter == PanParameter.FrontRearDivergence ? frontRearDivergenceDefault : divergenceDefault, 0, 100, double.NaN,
                        double.NaN) {
                //map paneraw to panner level
                var gcf = new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.PanLevel,
                                                          panParameter == PanParameter.FrontRearDivergence ? StandardLegends.PanFrontRearDivergenceLegends : StandardLegends.PanDivergenceLegends, this,
                                                          false, ScaleType.DisplayToOutput, double.NaN, double.NaN, 1, DisplayUnits.Unitless, KnobGenericAssignerFunction.LinkBehaviour.AlwaysRelative, false, false);

                GenericStorage storage;
                // Outside the control-room core family, the value is kept in offset snapshot
                // storage tied to the section's automation section; core-family products save it
                // to file storage under Pan.
                if (!Options.Options.IsControlRoomCoreFamily) {
                    storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
                }
                else {
                    storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Pan);
                }

                SetFunctions(gcf, storage,
                              new LinkToMasterSlaveGenericGrouping(this));
            }
        }
}
