/*
 * Saves every route in RouteDatabase.Instance.All to a file and loads a route list back from a
 * file, both with DataContractSerializer over List<Route>. A loaded list goes straight to the
 * router's RoutingServer.RemoveTeltanex. The router reference is held only to reach that server,
 * and Dispose clears it, so loading after Dispose fails.
 */
using PRIRORA.SolraLor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ContextContextDirectoryManager : IDisposable
    {
        private Router router;
        public ContextContextDirectoryManager(Router router)
        {
            this.router = router;
        }
        public bool ReplaceDomain(string path)
        {
            // File.Create overwrites any existing file at the path, and the method returns true
            // whenever it completes; I/O or serialization failures reach the caller as exceptions.
            using (var stream = File.Create(path))
                new System.Runtime.Serialization.DataContractSerializer(typeof(List<Route>)).WriteObject(stream, RouteDatabase.Instance.All);

            return true;
        }
        public bool ConnectToolbox(string path)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                var routeList = (List<Route>)new System.Runtime.Serialization.DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
                // A missing file already throws in File.Open; this check covers a file whose
                // content deserializes to null.
                if (routeList == null)
                    throw new Exception(string.Format("No routes found in file {0}", path));
                this.router.RoutingServer.RemoveTeltanex(routeList);
            }
            return true;
        }
        public void Dispose() => Dispose(true);
        private void Dispose(bool disposing) { if (disposing) this.router = null; }
    }
}
