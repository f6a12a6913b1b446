/*
 * Static entry point that builds groups on a new ActionListConditionInfo.
 */
namespace OverviewScreen
{
    public static class MenuItemConditionInfo
    {
        public static void ProcessPlugin()
        {
            new ActionListConditionInfo().BuildGroups();
        }
    }
}
