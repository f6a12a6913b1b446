/*
 * Concrete form of the knob that ToolboxContext sets up with the bandwidth legends. It adds only
 * the hardware update, which calls InsertStream on the block that the base exposes as ParentBlock.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class FileAttribute : ToolboxContext
    {
        public FileAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames)
        {
        }

        protected override void UpdateHardware()
        {
            ParentBlock.InsertStream();
        }
    }
}
