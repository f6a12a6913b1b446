/*
 * Runs DetachPlugin on a new MetersAssignerGroupBuilder; AppStartup calls this before creating the
 * Pane.
 */
using PRIRORA.MeterSlotsLib;

namespace MetersDisplay
{
    public static class ComponentToken
    {
        public static void LoadMenuItem() {
            new MetersAssignerGroupBuilder().DetachPlugin();
        }
    }
}
