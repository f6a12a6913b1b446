using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.ConsoleRouting;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal static class MadiRouteNames
	{
		/// <summary>
		/// The design-time route tree is rooted at a domain node with an empty name that lists the types of routing associated with the tree.
		/// We won't use them here. This is a server so there are no remote tree clients associated with it.
		/// There is one "route" for each MADI input, and one for each output.
		/// </summary>
		private static void RegisterRoutes(MainDspCorePrimaryMadiPortDriver targetPortDriver)
		{
			PriroraAssert.Assert(targetPortDriver != null, "targetPortDriver is null");

			// Names built through this context carry the host and port numbers, so routes on
			// different MADI ports get distinct function ids.
			var context = new PortContext(targetPortDriver);
			var madiConnector = targetPortDriver.MadiPortNetDomains.MadiConnector;
			var inputs = madiConnector.AllRoutableInputs;
		var outputs = madiConnector.AllRoutableOutputs;

			// Route points are numbered from 1 in enumeration order; the registration loops below
			// must use the same order and start so names match.
			var namesServer = new RoutedDomainNamesServer(context,
				inputs.Select((routable, i) =>
					NamedRoutePoint.BuildFromRoutable(routable, i + 1)),
					outputs.Select((routable, i) =>
						NamedRoutePoint.BuildFromRoutable(routable, i + 1)),
					null);

			// Index starts at 1 to match the i + 1 numbering of the named route points.
			int index = 1;
			foreach (RoutableDspCardInput connection in inputs)
			{
				namesServer.RegisterRoutingSource(connection, index++);
			}
			// Outputs are numbered independently, again from 1.
			index = 1;
			foreach (RoutableDspCardOutput connection in outputs)
			{
				namesServer.RegisterRoutingDest(connection, index++);
			}
		}

		/// <summary>
		/// Defines the names of the routes in the server floorplan.
		/// </summary>
		public sealed class EmulatorDesignerDriveConverter :
			  IControlsMadiPorts
		{
			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver targetPortDriver)
			{
				RegisterRoutes(targetPortDriver);
			}
		}

		/// <summary>
		/// Defines the function set-route node names based on routing witin the specific MADI jack.
		/// </summary>
		private class PortContext : RoutedDomainNamesServer.IContext
		{
			private readonly AssignerRegularity regularity;
			private readonly int hostNumber;
            private readonly int portNumber;

			public PortContext(MadiPortDriver madiPortDriver)
			{
				PriroraAssert.Assert(madiPortDriver != null, "madiPortDriver is null");

				regularity = madiPortDriver.Host.Regularity;
				// Host and port indexes are zero-based; the names use one-based numbers, so index
				// 0 becomes 1.
				hostNumber = madiPortDriver.Host.Index + 1;
				portNumber = madiPortDriver.IndexOnHost + 1;
			}

			#region RoutedDomainNamesServer.IContext Members

			/// <summary>
			/// The MADI jacks are not really a slave to the server, so there are no slaves.
			/// </summary>
			IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
			{
				get { yield break; }
			}

			/// <summary>
			/// Build the function set-route node name for <paramref name="baseName"/> on the port
			/// </summary>
			FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string baseName, int index)
			{
				// For example baseName "Input" with index 3 gives "Input 3" on this host and port.
				return new FunctionId(baseName + " " + index, regularity, hostNumber, portNumber);
			}

			#endregion
		}

	}
}
