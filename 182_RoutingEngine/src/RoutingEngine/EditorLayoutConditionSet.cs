/*
 * Saves every route of the routing context to a file as a List<Route> with DataContractSerializer
 * and loads such a file back, handing the routes to the context's RoutingServer through
 * ViewDialog. Both methods return true when they finish and report failure by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    sealed class EditorLayoutConditionSet : IDisposable
    {
        IRoutingContext routingContext;

        public EditorLayoutConditionSet(IRoutingContext value)
        {
            this.routingContext = value;
        }

        public bool PublishAssistant(string cacheFileName)
        {
            // File.Create truncates an existing file, so the previous content is replaced rather
            // than appended to.
            using(var stream = File.Create(cacheFileName))
            {
                var serializer = new DataContractSerializer(typeof (List<Route>));
                serializer.WriteObject(stream, this.routingContext.Routes.All);
            }

            return true;
        }

        public bool DeleteStore(string cacheFileName)
        {
            // FileMode.Open throws when the file is missing; nothing is created, and the stream is
            // read-only.
            using(var stream = File.Open(cacheFileName, FileMode.Open, FileAccess.Read))
            {
                var serializer = new DataContractSerializer(typeof (List<Route>));
                var routes = (List<Route>)serializer.ReadObject(stream);
                // Content that deserializes to null is treated as an error, not as an empty route
                // list.
                if(routes == null)
                    throw new Exception(string.Format("No routes found in file {0}", cacheFileName));

                this.routingContext.RoutingServer.ViewDialog(routes);
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.routingContext = null;
            }
        }
    }
}
