using PRIRORA.SolraLor;

namespace PatchRouting
{
    /// <summary>
    /// Converts between addresses and patch objects in both directions, reporting problems through
    /// message.
    /// </summary>
    internal interface MemorySetSymbolSite
    {
        /// <summary>
        /// Creates an array of patch nodes that exist in a CAV node, useful when comparing Patch support in CAV files.
        /// </summary>
        string[] ConnectNode { get; }
        /// <summary>
        /// Creates a Patch object that represents a Cav file.
        /// </summary>
        PluginSiteSymbolSite ChangeCommand(Address address,out string message);
        /// <summary>
        /// Creates an UpdateFile from a Patch File
        /// </summary>
        Address? UncheckAssembly(PluginSiteSymbolSite patch,out string message);
    }
}
