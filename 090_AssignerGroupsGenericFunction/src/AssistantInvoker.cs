/*
 * Chooses the component that BitmapSet's constructor builds; urlList falls to the default branch.
 */
namespace AssignerGroups.GenericFunction
{
    public enum AssistantInvoker
    {
        urlList,
        cancelInitialized,
        parentVersion
    }
}
