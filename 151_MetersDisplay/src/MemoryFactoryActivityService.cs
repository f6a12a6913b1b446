/*
 * Entry point for the memory build: it creates a meters-display group builder and runs its
 * inherited BuildGroups method.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    public static class MemoryFactoryActivityService
    {
        public static void BuildMemory()
        {
            var groupBuilder = new MetersDisplayGroupBuilder();

            groupBuilder.BuildGroups();
        }
    }
}
