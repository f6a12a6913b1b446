/*
 * Saves the context's routes to a file and loads them back with DataContractSerializer as a
 * List<Route>. Save needs only the context's Routes. Load passes the list it reads to the routing
 * server's MakeExistingRoutes, so its context must also supply a RoutingServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
	internal sealed class RouteFileStore: IDisposable
	{
		private IRoutingContext context;

		public RouteFileStore(IRoutingContext context)
		{
			this.context = context;
		}

		public bool Save(string path)
		{
			using (var stream = File.Create(path))
			{
				var dcs = new DataContractSerializer(typeof(List<Route>));
				dcs.WriteObject(stream, context.Routes.All);
			}

			return true;
		} 

		public bool Load(string path)
		{
			using (var stream = File.Open(path, System.IO.FileMode.Open, FileAccess.Read))
			{
				var dcs = new DataContractSerializer(typeof(List<Route>));
				var routes = (List<Route>)dcs.ReadObject(stream);
				// A null list ends the load with an exception that names the file, and no routes
				// are made.
				if (routes == null)
					throw new Exception(string.Format("No routes found in file {0}", path));
				context.RoutingServer.MakeExistingRoutes(routes);
			}
		
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing) return;
			context = null;		// Not owned.
		}
	}
}
