/*
 * Two request kinds: add and remove.
 */
namespace PRIRORA.ProjectLib
{
    public enum RequestType
    {
        Add,
        Remove
    }
}
