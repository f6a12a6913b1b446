/*
 * Builds the meters-display control and function groups through a new MetersDisplayGroupBuilder on
 * each call.
 */
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    public static class StoreGroupAttribute
    {
        public static void CloseActivator()
        {
            new MetersDisplayGroupBuilder().BuildGroups();
        }
    }
}
