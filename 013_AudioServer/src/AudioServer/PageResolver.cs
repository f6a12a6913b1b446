/*
 * Boolean function that starts false and is shown on a switch with the dynamic filters-in legends.
 * Snapshots go to the parent block's AutoSection, grouping uses
 * BoolRelativeMasterSlaveGenericGrouping, and hardware updates call SortBitmap on that block.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class PageResolver : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        private readonly AssistantStream parentBlock;

        public PageResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(defaultValue, false)
        {
            parentBlock = activeNames;

            // parentBlock is assigned first because the storage reads its AutoSection.
            base.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.DynFiltersInLegends, this), new SnapshotStorageGenericStorage(this, parentBlock.AutoSection), new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parentBlock.SortBitmap();
        }
    }
}
