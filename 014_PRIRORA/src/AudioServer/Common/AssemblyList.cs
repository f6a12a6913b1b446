/*
 * A divergence pan control for one pan section, limited to 0 to 100, is built here from a knob,
 * storage and link-to-master grouping that all act on this function. The pan parameter passed in
 * decides which initial-value instance and which legend set it uses.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class AssemblyList : DatabaseService
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(0d);

        private static readonly RealValueEventArgs SecondInitial = new RealValueEventArgs(0d);

        /// <summary>
        /// FrontRearDivergence takes SecondInitial and the front-rear divergence legends, and every
        /// other parameter takes Initial and the plain divergence legends. Both initial values are
        /// 0.
        /// </summary>
        public AssemblyList(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection, PanParameter panParameter)
            : base(panSection, panParameter, panParameter == PanParameter.FrontRearDivergence ? SecondInitial : Initial, 0d, 100d, double.NaN, double.NaN)
        {
            var knob = new KnobGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, DivergenceKnob, panParameter == PanParameter.FrontRearDivergence ? PanFrontRearDivergenceLegends : PanDivergenceLegends, this, displayAsFeedback: false)
            {
                Lockout = new LockoutProperties(this)
            };

            // A global option picks the storage: memento file storage in the GlobalNonOrientation
            // category for the control-room core family, otherwise offset snapshot storage tied to
            // the section's automation section.
            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);

            GenericGrouping genericGrouping = new LinkToMasterSlaveGenericGrouping(this);

            this.SetFunctions(knob, genericStorage, genericGrouping);
        }
    }
}
