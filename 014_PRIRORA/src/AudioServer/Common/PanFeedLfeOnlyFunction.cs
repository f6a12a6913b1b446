/*
 * Builds the on/off pan control for PanParameter.FeedLfeOnly, which starts off. It connects the
 * control to a switch assigner using its standard legends, to a storage picked by product family,
 * and to a bool relative master/slave grouping.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal class PanFeedLfeOnlyFunction : PanningBoolGenericFunction
    {
        /// <summary>
        /// Shared by every instance. The value is false, so each new switch starts off.
        /// </summary>
        private static readonly BoolValueEventArgs defaultInitValue = BoolValueEventArgs.GetBoolValueEventArgs(false);

        public PanFeedLfeOnlyFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection)
            : base(panSection, PanParameter.FeedLfeOnly, defaultInitValue)
        {
            var generic = new SwitchGenericAssignerFunction(name, regularity, regular, functionNumber, StandardLegends.PanFeedLfeOnlyLegends, this);
            GenericStorage track;
            // Outside the control-room core family, the value goes into the pan section's
            // automation snapshots, with no offset unlike the real-valued controls. Inside that
            // family, it goes into a simple memento file.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                track = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                track = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Simple, false);
            }

            SetFunctions(generic, track, new BoolRelativeMasterSlaveGenericGrouping(this));
        }
    }
}
