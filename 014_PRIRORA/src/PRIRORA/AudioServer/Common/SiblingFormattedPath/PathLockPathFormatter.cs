/*
 * Locks the formats of a sibling pair by making the other block a slave of the first block's
 * functions, and undoes that link when the pair splits.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    public class PathLockPathFormatter : SiblingPathFormatter
    {
        #region Constructors etc. - - - - -

        public PathLockPathFormatter(ISiblingFormattedPath siblingFormattedPath): base(siblingFormattedPath)
        {
        }

        #endregion

        #region SiblingPathFormatter override - - - -

        protected override void MakeFunctionGroups(ProcessingBlock firstBlock, ProcessingBlock otherBlock)
        {
            // The grouping is swapped before linking so the master links land on the format-locked
            // grouping; removal reverses this, unlinking first and then restoring the normal
            // grouping.
            otherBlock.ReplaceGenericGrouping(GenericGroupingPurpose.FormatLocked);
            otherBlock.SetGroupingMaster(firstBlock);
        }

        protected override void RemoveFunctionGroups(ProcessingBlock firstBlock, ProcessingBlock otherBlock)
        {
            otherBlock.RemoveGroupingMaster(firstBlock);
            otherBlock.ReplaceGenericGrouping(GenericGroupingPurpose.Normal);
        }

        #endregion
    }
}
