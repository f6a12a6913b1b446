/*
 * Declares an internal enum with two members, NAME and INFO.
 */
namespace Project
{
    internal enum TreeNodeInfoDirectoryManager
    {
        NAME,
        INFO
    }
}
