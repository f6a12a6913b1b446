/*
 * Defines the on/off pan switch for the FeedLfeOnly parameter, which starts off. Unlike the
 * real-valued pan functions, it uses a switch assigner, plain snapshot storage rather than offset
 * storage, and bool-relative master/slave grouping.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanFeedLfeOnlyFunction : PanningBoolGenericFunction
    {
        private static readonly BoolValueEventArgs s_initVal = BoolValueEventArgs.GetBoolValueEventArgs(false);
        public PanFeedLfeOnlyFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection)
            : base(panSection, PanParameter.FeedLfeOnly, s_initVal)
        {
            var assignerFunction = new SwitchGenericAssignerFunction(name, regularity, regular, index,
                                                             StandardLegends.PanFeedLfeOnlyLegends, this);

            GenericStorage storage;
            // Inside the control-room core family the value goes to a memento file in the panning
            // category instead of a snapshot of the automation section.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Panning);
            }

            SetFunctions(assignerFunction,
                         storage,
                         new BoolRelativeMasterSlaveGenericGrouping(this)
                         );
        }
    }
}
