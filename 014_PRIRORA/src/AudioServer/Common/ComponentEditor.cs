/*
 * A left-right style pan control drives whichever pan parameter the caller names, within -1 to 1.
 * The caller supplies the initial value and legends, and the constructor wires a locked-out knob,
 * storage and link-to-master grouping to this function.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class ComponentEditor : DatabaseService
    {
        /// <summary>
        /// Only the -1 to 1 range is fixed here, so one class serves several parameters that share
        /// that range.
        /// </summary>
        public ComponentEditor(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection, PanParameter panParameter, RealValueEventArgs initValue, string[] legends)
            : base(
                panSection,
                panParameter,
                initValue,
                minimumRealValue: -1d,
                maximumRealValue: 1d,
                double.NaN,
                double.NaN)
        {
            // The knob always uses the LeftRightKnob display, whatever parameter is chosen, and
            // its lockout is bound to this function.
            var knob = new KnobGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, LeftRightKnob, legends, this, displayAsFeedback: false)
            {
                Lockout = new LockoutProperties(this)
            };

            // Memento file storage is used for the control-room core family and offset snapshot
            // storage on the section's automation section otherwise.
            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);

            GenericGrouping genericGrouping = new LinkToMasterSlaveGenericGrouping(this);

            this.SetFunctions(knob, genericStorage, genericGrouping);
        }
    }
}
