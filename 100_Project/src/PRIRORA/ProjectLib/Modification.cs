/*
 * Three modification kinds: save, load and clear.
 */
namespace PRIRORA.ProjectLib
{
    public enum Modification
    {
        Save,
        Load,
        Clear
    }
}
