/*
 * Persists routes with DataContractSerializer. SaveRoutes writes the context's full route list to
 * a file, and LoadRoutes reads such a list back and passes it to the routing server's FindCommand.
 * Dispose clears the held context, so both methods must be called before Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   // Saves the current routes to a file and loads routes back into the routing server.
   internal sealed class RouteFileStore : IDisposable
   {
      private IRoutingContext m_routingContext;

      public RouteFileStore(IRoutingContext routingContext)
      {
         m_routingContext = routingContext;
      }

      public bool SaveRoutes(string path)
      {
         // File.Create overwrites any existing file at the path.
         using (FileStream stream = File.Create(path))
         {
            new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, m_routingContext.Routes.All);
         }
         return true;
      }

      public bool LoadRoutes(string path)
      {
         using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
         {
            var routes = (List<Route>)new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
            // A file that deserialises to a null list raises an exception; both methods return
            // true or throw, never false.
            if (routes == null)
               throw new Exception(string.Format("No routes found in file {0}", path));
            m_routingContext.RoutingServer.FindCommand(routes);
         }
         return true;
      }

      public void Dispose()
      {
         Dispose(true);
      }

      private void Dispose(bool disposing)
      {
         if (disposing)
            m_routingContext = null;
      }
   }
}
