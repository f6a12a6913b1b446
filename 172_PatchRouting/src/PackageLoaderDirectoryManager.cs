/*
 * Declares two methods that map an Address to a PaneStreamDirectoryManager and back, each
 * returning a message through an out parameter.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    internal interface PackageLoaderDirectoryManager
    {
        PaneStreamDirectoryManager SortStore(Address address, out string message);
        System.Nullable<Address> DisconnectEditor(PaneStreamDirectoryManager item, out string message);
    }
}
