/*
 * Defines a boolean function that starts false and is shown on a switch labelled with the expand
 * legends. It keeps snapshots in the parent block's AutoSection and groups through
 * LinkToMasterSlaveGenericGrouping. Its hardware update calls RemoveAspect on that block.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class DiskStack : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Two legend texts for the switch assigner, the short form first.
        /// </summary>
        private static readonly string[] expandLegends = new string[] { "Exp", "Expand" };

        private readonly AssistantStream parentBlock;

        public DiskStack(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(defaultValue, false)
        {
            parentBlock = activeNames;

            // The storage reads parentBlock.AutoSection, so parentBlock must be assigned before
            // this call, as the line above does.
            base.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, expandLegends, this), new SnapshotStorageGenericStorage(this, parentBlock.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parentBlock.RemoveAspect();
        }
    }
}
