/*
 * Writes every route in RouteDatabase to a file as a List<Route> using DataContractSerializer, and
 * reads such a file back, passing the routes to the router's routing server. Save and load use the
 * same serializer type, so a saved file can be loaded again. Dispose only drops the router
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;

namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;

    internal sealed class RouteFileSerializer : IDisposable
    {
        private Router router;
        public RouteFileSerializer(Router router)
        {
            this.router = router;
        }
        public bool SaveRoutes(string fileName)
        {
            // File.Create overwrites any existing file of that name.
            using (var fs = File.Create(fileName))
            {
                var ser = new DataContractSerializer(typeof(List<Route>));
                ser.WriteObject(fs, RouteDatabase.Instance.All);

                return true;
            }
        }

        public bool LoadRoutes(string fileName)
        {
            using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                var ser = new DataContractSerializer(typeof(List<Route>));

                var routes = (List<Route>)ser.ReadObject(fs);
                // ReadObject yields null when the file holds a null list, which is reported as an
                // exception rather than false.
                if (routes == null)
                {
                    throw new Exception(string.Format("No routes found in file {0}", fileName));
                }
                // Loaded routes go to router.RoutingServer, not into RouteDatabase directly.
                router.RoutingServer.UpdateStub(routes);

                return true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {  
                // After Dispose, LoadRoutes fails because the router is gone; SaveRoutes does not
                // use the router.
                this.router = null;
            }
        }
    }
}
