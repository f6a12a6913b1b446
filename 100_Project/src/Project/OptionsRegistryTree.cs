/*
 * Two options states, HasChanged (0) and BeingSaved (1).
 */
namespace Project
{
    public enum OptionsRegistryTree
    {
        HasChanged,
        BeingSaved,
    }
}
