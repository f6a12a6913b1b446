/*
 * Saves the context's routes to a file and loads routes back from one, using
 * DataContractSerializer with List<Route> as the root type, and hands loaded routes to the routing
 * server's BuildBitmap. Dispose only drops the context reference, so saving and loading belong
 * before disposal.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using PRIRORA.RoutingEngine;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Class that wraps the files associated with each route
	/// </summary>
	internal sealed class LineSiteActivityService : IDisposable
	{
		#region Fields

		private IRoutingContext context;

		#endregion

		#region Constructors

		public LineSiteActivityService(IRoutingContext context)
		{
			this.context = context;
		}

		#endregion

		#region Public methods

		public bool ClonePane(string fileName)
		{
			// File.Create replaces any existing file; errors surface as exceptions, so true is the
			// only value returned.
			using (var stream = File.Create(fileName))
			{
				var serializer = new DataContractSerializer(typeof(List<Route>));
				serializer.WriteObject(stream, this.context.Routes.All);
			}
			return true;
		}

		public bool LoadActivity(string fileName)
		{
			using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
			{
				var serializer = new DataContractSerializer(typeof(List<Route>));
				var routes = (List<Route>) serializer.ReadObject(stream);
				// A file holding a null list is refused with an exception; an empty list is passed
				// on unchanged.
				if (routes == null)
				{
					throw new Exception($"No routes found in file {fileName}");
				}

				this.context.RoutingServer.BuildBitmap(routes);
			}
			return true;
		}

		#endregion

		#region Interface implementations : IDisposable

		public void Dispose()
		{
			IncreaseAction();
		}

		#endregion

		#region Private methods

		private void IncreaseAction(bool manage = true)
		{
			if (false == manage)
				return;

			this.context = null;
		}
		#endregion
	}
}
