/*
 * Builds the LFE gain knob for a pan section and lets its grouping be rebuilt for a given purpose.
 * The converter range is -10000 to 10, with -85 as the third limit and NaN as the fourth. The
 * default is -10000, the bottom of the range, and the knob displays decibels. Storage follows the
 * product family. Grouping starts as an offset-relative master/slave grouping; the interface
 * method returns a format-locked grouping instead when asked for the IO_Format purpose.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
        /// <summary>
        /// Handles the LFE level control.
        /// </summary>
        internal class FunctionSite : ConnectionConverter, IHasReplaceableGenericGrouping {
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-10000);

            public FunctionSite(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection)
                : base(panSection, PanParameter.LfeGain, defaultValue, -10000, 10, -85, double.NaN) {
                var gcf = new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.Decibels,
                                                          StandardLegends.PanLfeLegends, this, false,
                                                          ScaleType.DisplayToOutput, double.NaN, double.NaN, 1.0, DisplayUnits.Unitless,
                                                          KnobGenericAssignerFunction.LinkBehaviour.AlwaysRelative, false, false);

                GenericStorage storage;
                if (!Options.Options.IsControlRoomCoreFamily) {
                    storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
                }
                else {
                    storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Pan);
                }

                // Calling the interface method with Undefined builds the first grouping through
                // the same path that later replacements use.
                SetFunctions(gcf, storage, ((IHasReplaceableGenericGrouping)this).BuildGenericGrouping(GenericGroupingPurpose.Undefined));
            }

            GenericGrouping IHasReplaceableGenericGrouping.BuildGenericGrouping(GenericGroupingPurpose purpose) {
                if (purpose == GenericGroupingPurpose.IO_Format) {
                    return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
                }

                return new OffsetRelativeMasterSlaveGenericGrouping(this);
            }
        }
}
