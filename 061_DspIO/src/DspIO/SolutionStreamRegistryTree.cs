using System.Diagnostics;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace DspIO
{
    /// <summary>
    /// Address-based wrappers over the routing tree. Each one resolves its addresses first and
    /// returns a specific Result when a source or destination cannot be resolved, before any
    /// routing is done.
    /// </summary>
    internal static class SolutionStreamRegistryTree
    {
        /// <summary>
        /// Maps the relevant DSP slots, so the DSP input 'target' is patched to listen upon the DSP output 'source'.
        /// </summary>
        /// <param name="urlList">Command queue.</param>
        /// <param name="cancelInitialized">DSP output.</param>
        /// <param name="parentVersion">DSP input.</param>
        /// <returns></returns>
        internal static Result ConnectWindow(this CommandQueueRegistryTree urlList,
            Address cancelInitialized, NetworkInvokerRegistryTree<OutlineFactoryRegistryTree> parentVersion)
        {
            // An unresolved source returns ConnectionNotExist and an unresolved destination
            // returns ConnectionDestRefInvalid. Both are logged by the resolver.
            var srcConn = DetachBookmark(urlList, cancelInitialized);
            if (srcConn == null)
                return Result.ConnectionNotExist;
            return urlList.RebuildImage(srcConn, parentVersion);
        }

        /// <summary>
        /// Maps the relevant DSP slots, so the DSP input 'target' is patched to listen upon the DSP output 'source'.
        /// </summary>
        /// <param name="urlList">Command queue.</param>
        /// <param name="cancelInitialized">DSP output.</param>
        /// <param name="parentVersion">DSP input.</param>
        /// <returns></returns>
        internal static Result ConnectWindow(this CommandQueueRegistryTree urlList,
            NetworkInvokerRegistryTree<MenuSerializerRegistryTree> cancelInitialized, Address parentVersion)
        {
            var dest = JoinAspect(urlList, parentVersion);
            if (dest == null)
                return Result.ConnectionDestRefInvalid;
            return urlList.RebuildImage(cancelInitialized, dest);
        }

        /// <summary>
        /// Maps the relevant DSP slots, so the DSP input 'target' is patched to listen upon the DSP output 'source'.
        /// </summary>
        /// <param name="urlList">Command queue.</param>
        /// <param name="cancelInitialized">Addres of DSP output.</param>
        /// <param name="parentVersion">Address of DSP input.</param>
        /// <returns></returns>
        internal static Result ConnectWindow(this CommandQueueRegistryTree urlList,
            Address cancelInitialized, Address parentVersion)
        {
            // The source is resolved before the destination, so when both are invalid the result
            // is ConnectionNotExist.
            var srcConn = DetachBookmark(urlList, cancelInitialized);
            if (srcConn == null)
                return Result.ConnectionNotExist;
            var dest = JoinAspect(urlList, parentVersion);
            if (dest == null)
                return Result.ConnectionDestRefInvalid;
            return urlList.RebuildImage(srcConn, dest);
        }

        /// <summary>
        /// Disconnects (in DSP parlance) or unroutes (in our parlance) a DSP input from a specific output by the input 'target'.
        /// </summary>
        /// <param name="urlList">Command queue.</param>
        /// <param name="cancelInitialized">Input address.</param>
        /// <returns></returns>
        internal static Result TestStream(this CommandQueueRegistryTree urlList, Address cancelInitialized)
        {
            // Clearing needs only the destination, because the tree looks up the current source
            // for that input itself.
            var dest = JoinAspect(urlList, cancelInitialized);
            if (dest == null)
                return Result.ConnectionDestRefInvalid;
            return urlList.DisposeDirectory(dest);
        }

        private static NetworkInvokerRegistryTree<MenuSerializerRegistryTree> DetachBookmark(CommandQueueRegistryTree urlList,
            Address cancelInitialized)
        {
            int slot;
            // The resolver returns the output together with the slot encoded in the address.
            var src = urlList.DisposeTemplate.Sources.SortForm(cancelInitialized, out slot);
            if (src != null)
            {
                return new NetworkInvokerRegistryTree<MenuSerializerRegistryTree>(src, slot);
            }
            WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", cancelInitialized);
            return null;
        }

        private static NetworkInvokerRegistryTree<OutlineFactoryRegistryTree> JoinAspect(CommandQueueRegistryTree urlList,
            Address cancelInitialized)
        {
            int slot;
            // The resolver returns the input together with the slot encoded in the address.
            var dest = urlList.DisposeTemplate.Dests.SortForm(cancelInitialized, out slot);
            if (dest != null)
            {
                return new NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>(dest, slot);
            }
            WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", cancelInitialized);
            return null;
        }
    }
}
