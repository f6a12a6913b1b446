/*
 * Entry point that creates the meters display group builder and runs its inherited BuildGroups.
 */
namespace MetersDisplay
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.UIConfig;

    public static class ViewScopeMemoryResolver
    {
        public static void ProcessIcon()
        {
            GroupBuilder builder = new ConditionMemoryResolver();
            builder.BuildGroups();
        }
    }
}
