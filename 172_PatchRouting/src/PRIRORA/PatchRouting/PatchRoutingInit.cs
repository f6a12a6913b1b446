/*
 * Creating an instance constructs the console-wide patch routing file browser function on channel
 * 0, sub-channel 0, without storing it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PatchRouting;

namespace PRIRORA.PatchRouting
{
    public class PatchRoutingInit
    {
        public PatchRoutingInit()
        {
            new ToolboxSerializerDriveConverter("PatchRoutingFileBrowserFunction",
                AssignerRegularity.PerConsole, 0, 0);
        }
    }
}
