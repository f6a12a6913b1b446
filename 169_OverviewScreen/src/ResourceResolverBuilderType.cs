/*
 * Static entry point that creates a NetworkAttributeBuilderType and calls its BuildGroups.
 */
namespace OverviewScreen
{
    public static class ResourceResolverBuilderType
    {
        public static void SplitReference()
        {
            new NetworkAttributeBuilderType().BuildGroups();
        }
    }
}
