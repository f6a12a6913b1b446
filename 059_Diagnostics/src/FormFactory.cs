/*
 * Declares a delegate that takes a PackageFactory and returns a bool.
 */
namespace PRIRORA.Diagnostics
{
    delegate bool DockingPaneTree(PackageFactory profile);
}
