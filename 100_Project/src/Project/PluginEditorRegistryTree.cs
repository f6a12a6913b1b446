/*
 * Two kinds, Status and Commands, valued 0 and 1.
 */
namespace Project
{
    public enum PluginEditorRegistryTree
    {
        Status,
        Commands,
    }
}
