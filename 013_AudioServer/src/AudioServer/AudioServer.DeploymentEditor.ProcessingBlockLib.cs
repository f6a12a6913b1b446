/*
 * Prepares a processing block for deployment: a MemoryQueue has its icon removed, and a
 * TeltanexHelper calls PublishConnection(true) on each of its PluginDictionary functions.
 */
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
    internal static class DeploymentEditor
    {
        public static void OrderResource(ProcessingBlock block)
        {
            MemoryQueue queue = block as MemoryQueue;
            queue?.RemoveIcon();

            if (block is TeltanexHelper)
            {
                foreach (PluginDictionary function in block.AllGenericFunctions.OfType<PluginDictionary>())
                {
                    function.PublishConnection(true);
                }
            }
        }
    }
}
