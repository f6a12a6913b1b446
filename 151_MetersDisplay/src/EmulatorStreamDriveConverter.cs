/*
 * Runs BuildGroups on a new MetersDisplayGroupBuilder to set up the meters display groups.
 */
namespace MetersDisplay
{
    public static class EmulatorStreamDriveConverter
    {
        public static void OrderResource()
        {
            new MetersDisplayGroupBuilder().BuildGroups();
        }
    }
}
