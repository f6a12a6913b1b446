/*
 * Constructs an XmlFileEventArgsRegistryTree and a PageEventArgsRegistryTree with the
 * configuration and scope and keeps neither, so only their constructors' effects remain.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.CmdInterp;
    
    public static class ProcessTreeRegistryTree
    {
        public static void ConnectWindow(this StubOptionsRegistryTree configuration, SymbolScope scope)
        {
            new XmlFileEventArgsRegistryTree(configuration, scope);
            new PageEventArgsRegistryTree(configuration, scope);
        }
    }
}
