/*
 * Exports a snapshottable types provider that has no members of its own. The four parameter id
 * types it registers are declared entirely in its SnapshottableTypes attribute.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Snapshotting;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(SnapshottableTypesProvider))]
    [SnapshottableTypes(new Type[] { typeof (DeviceParameterId), typeof (AnalogueInputParameterId), typeof (AnalogueOutputParameterId), typeof (GpiOutputParameterId) })]
    internal sealed class StageBoxSnapshottableTypes : SnapshottableTypesProvider
    {
        public StageBoxSnapshottableTypes ()
        {
        }
    }
}
