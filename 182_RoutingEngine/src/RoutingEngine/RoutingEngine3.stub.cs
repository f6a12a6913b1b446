/*
 * Saves the context's routes to a file as a DataContract-serialized List<Route>, and loads such a
 * file by handing the list to the routing server's ViewPath. Both methods either return true or
 * throw. Dispose only drops the context reference, after which both methods fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal sealed class RouteFileSerializer : IDisposable
	{
		private IRoutingContext context;

		public RouteFileSerializer(IRoutingContext context)
		{
			this.context = context;
		}

		public bool SaveRoutes(string path)
		{
			// File.Create overwrites any existing file at the path.
			using (FileStream stream = File.Create(path))
			{
				new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, context.Routes.All);
			}
			return true;
		}

		public bool LoadRoutes(string path)
		{
			using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
			{
				List<Route> routes = (List<Route>)new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
				// A null result throws rather than reaching ViewPath.
				if (routes == null)
				{
					throw new Exception($"No routes found in file {path}");
				}
				context.RoutingServer.ViewPath(routes);
			}
			return true;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				context = null;
			}
		}
	}
}
