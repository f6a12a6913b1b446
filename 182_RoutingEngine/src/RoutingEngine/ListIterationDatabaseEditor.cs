/*
 * Saves every route held by the routing context to a file and loads a route list back from a file
 * into the routing server, using a DataContractSerializer over List<Route> in both directions. The
 * context is kept only until Dispose clears it, so both calls need an undisposed instance. The
 * static class adds NetManager extensions that cache an item's display text and list the
 * components reachable from an address.
 */
using System;
using System.Diagnostics.Contracts;
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ToolbarCollectionDatabaseEditor : IDisposable
    {
        private IRoutingContext context;

        public ToolbarCollectionDatabaseEditor(IRoutingContext context)
        {
            this.context = context;
        }

        public bool ExtractControl(string fileName)
        {
            // File.Create overwrites an existing file, so an earlier export with the same name is
            // lost.
            using (FileStream stream = File.Create(fileName))
            {
                new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, this.context.Routes.All);
            }
            // The result is always true; a failure surfaces as an exception instead.
            return true;
        }

        public bool EnableQueue(string fileName)
        {
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                List<Route> routes = (List<Route>) new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
                // A file holding a serialized null list is rejected here rather than passed on to
                // the routing server.
                if (routes == null)
                    throw new Exception(string.Format("No routes found in file {0}", fileName));
                this.context.RoutingServer.UncheckConnection(routes);
            }
            return true;
        }

        public void Dispose()
        {
            InsertXmlFile(true);
        }

        private void InsertXmlFile(bool disposing)
        {
            if (disposing)
                this.context = null;
        }
    }

    internal static partial class FunctionEventArgsDatabaseEditor
    {
        public static string RegisterTreeNode(this NetManager netManager, INetDecoratable item, ref string cachedText)
        {
            // The ref parameter is the cache. Once it holds text, that text is returned even if
            // netManager or the item's state has changed since. With no NetManager, the plain
            // ToString result is cached.
            return cachedText ?? (cachedText = netManager == null ? item.ToString() : item.ToDecoratedString(netManager, DecoratedStringFlags.AnnotatedState));
        }

        public static Domain ExtractControl(this NetManager netManager, Address address)
        {
            return netManager.Domains.Redirector.GetRedirectedDomain(address);
        }

        public static IEnumerable<Component> InsertXmlFile(this NetManager netManager, Address address)
        {
            // This is a lazy iterator. For an IO address the EnableQueue components come first,
            // then the redirected domain if it is a Component.
            if (address.IsIO)
                foreach (Component component in EnableQueue(netManager, address))
                    yield return component;
            Component redirected = netManager.ExtractControl(address) as Component;
            if (redirected != null)
                yield return redirected;
        }
    }
}
