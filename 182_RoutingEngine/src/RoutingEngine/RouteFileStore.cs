/*
 * Writes the context's current route list to a file with DataContractSerializer and reads a saved
 * list back into the routing server through CloneOutline. Dispose only clears the context
 * reference, so the store must not be used after it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.RoutingEngine
{
	sealed class RouteFileStore : IDisposable
	{
		private PRIRORA.RoutingEngine.IRoutingContext context;

		public RouteFileStore(PRIRORA.RoutingEngine.IRoutingContext context)
		{
			this.context = context;
		}

		public bool SaveRoutes(string path) 
		{
			// File.Create replaces any existing file. Serializer and IO errors are thrown to the
			// caller, so true is the only value ever returned.
			using (System.IO.FileStream fileStream = System.IO.File.Create(path)) {
				new DataContractSerializer(typeof(List<PRIRORA.RoutingEngine.Route>)).WriteObject(fileStream, this.context.Routes.All);
			}
			return true;
		}

		public bool LoadRoutes(string path)
		{
			using (System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
				List<PRIRORA.RoutingEngine.Route> list = (List<PRIRORA.RoutingEngine.Route>)new DataContractSerializer(typeof(List<PRIRORA.RoutingEngine.Route>)).ReadObject(fileStream);
				// A file that deserializes to null raises an exception naming the path, and
				// CloneOutline is not called.
				if (list == null) {
					throw new Exception(string.Format("No routes found in file {0}", path));
				}
				this.context.RoutingServer.CloneOutline(list);
			}
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing) {
				this.context = null;
			}
		}
	}
}
