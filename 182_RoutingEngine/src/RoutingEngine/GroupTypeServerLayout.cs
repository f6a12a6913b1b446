/*
 * Saves the context's current routes to a file and loads routes from a file into the server, using
 * DataContractSerializer with the contract type List<Route> in both directions. Both methods
 * return true only on success and let I/O and serialization exceptions reach the caller. Dispose
 * clears the context reference, after which both methods fail on the null context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal sealed class GroupTypeServerLayout : IDisposable
    {
        private TemplateListServerLayout context;

        public GroupTypeServerLayout(TemplateListServerLayout context)
        {
            this.context = context;
        }

        public bool LoadPage(string path)
        {
            // File.Create replaces the contents of any existing file at the path.
            using( FileStream stream = File.Create(path))
            {
                var serializer = new DataContractSerializer(typeof (List<Route>));
                serializer.WriteObject(stream, this.context.ExitActivator.SearchStub);
            }

            return true;
        }

        public bool SearchPartition(string path)
        {
            // The file is opened read-only, and a missing file throws before any routes are handed
            // to the server.
            using( FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                var serializer = new DataContractSerializer(typeof (List<Route>));
                var routes = (List<Route>)serializer.ReadObject(stream);

                // A null result from deserialization is turned into an exception, so the server is
                // never given a null list.
                if (routes == null) throw new Exception(string.Format("No routes found in file {0}", path));

                // The whole deserialized list is passed to the server in one call.
                this.context.QuoteReference.ExitActivator(routes);
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            if (disposing) this.context = null;
        }
    }
}
