/*
 * Declares a read-only string array property and two methods converting between an Address and a
 * MenuStreamDirectoryManager, each returning a message through an out parameter.
 */
using PRIRORA.SolraLor;

namespace PatchRouting
{
    internal interface DockingPaneStreamDirectoryManager
    {
        string[] SaveReference
        {
            get;
        }
        MenuStreamDirectoryManager DetachPackage(Address address, out string message);
        System.Nullable<Address> ShowSymbol(MenuStreamDirectoryManager item, out string message);
    }
}
