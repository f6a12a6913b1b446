/*
 * Defines a divergence control for a pan section, on a 0 to 100 range with a default of 0. After
 * the base is built, the constructor creates a knob assigner, a storage object and a master-slave
 * link grouping, all bound to this instance, and passes them to SetFunctions. Front-rear
 * divergence differs only in its legends and its default-value instance.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// A <see cref="RealGenericFunction"/> which represents divergence
    /// </summary>
    internal class ConfigSettings : ConnectionQueue
    {
        private static readonly RealValueEventArgs DefaultValue =
            new RealValueEventArgs(0);

        private static readonly RealValueEventArgs FrontRearDefaultValue =
            new RealValueEventArgs(0);

        public ConfigSettings(string name, AssignerRegularity regularity, int regular,
            int index, PanSection panSection,
            PanParameter panParameter) : base(panSection, panParameter,
            panParameter == PanParameter.FrontRearDivergence ? FrontRearDefaultValue : DefaultValue,
            0, 100, double.NaN, double.NaN)
        {
            var knob = new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.Divergence,
                panParameter == PanParameter.FrontRearDivergence
                    ? StandardLegends.PanFrontRearDivergenceLegends
                    : StandardLegends.PanDivergenceLegends,
                this);
            GenericStorage genericStorage;
            // Outside the control-room core family the value is stored as an offset real snapshot
            // tied to the pan section's AutoSection; inside it, it goes to a memento file keyed by
            // regularity.
            if (!Options.Options.IsControlRoomCoreFamily)
                genericStorage = new OffsetRealSnapshotStorageGenericStorage(this,
                    panSection.AutoSection);
            else
                genericStorage = new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(knob, genericStorage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }
}
