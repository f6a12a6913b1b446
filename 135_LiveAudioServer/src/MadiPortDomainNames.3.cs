/*
 * Registers MADI ports with the routed domain names server. A shared composition part receives
 * each primary MADI port driver. It builds a domain router from the port connector's routable
 * inputs and outputs, named by one-based position. It then registers each point as a routing
 * source or destination with that same number. PortContext builds function ids from the host's
 * regularity and its one-based host and port numbers, and reports no slaves.
 */
namespace LiveAudioServer
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;

	using PRIRORA.ConsoleRouting;
	using PRIRORA.ConsoleRouting.RemoteClientSupport;

	using PRIRORA.NetworkTypes;

	internal static class MadiPortDomainNames
	{

		private class PortContext : RoutedDomainNamesServer.IContext
		{
			private readonly AssignerRegularity regularity;
			private readonly int hostNumber;
			private readonly int portNumber;

			public PortContext(MadiPortDriver portDriver)
			{
				this.regularity = portDriver.Host.Regularity;
				// Stored indices are zero-based and converted to one-based numbers, so host index
				// 0 and port index 2 become host 1, port 3.
				this.hostNumber = portDriver.Host.Index + 1;
				this.portNumber = portDriver.IndexOnHost + 1;
			}

			IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
			{
				get
				{
					yield break;
				}
			}

			FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
			{
				// The number is appended to the name after a space, so the name "X" with number 4
				// gives "X 4".
				return new FunctionId(
					name + " " + number,
					this.regularity,
					this.hostNumber,
					this.portNumber);
			}
		}

		private static void RegisterPort(
			RoutedDomainNamesServer.Factory factory,
			MainDspCorePrimaryMadiPortDriver portDriver)
		{
			var context = new PortContext(portDriver);
			var connector = portDriver.MadiPortNetDomains.MadiConnector;
			var inputRoutingPoints = connector.AllRoutableInputs;
			var outputRoutingPoints = connector.AllRoutableOutputs;
			var domainsRouter = factory.Build(
				context,
				inputRoutingPoints.Select((routable, index) => NamedRoutePoint.BuildFromRoutable(routable, index + 1)),
				outputRoutingPoints.Select((routable, index) => NamedRoutePoint.BuildFromRoutable(routable, index + 1)),
				null);

			{
				// Numbering restarts at 1 for each list, to match the index + 1 numbering passed
				// to Build above. The two must agree for names and registrations to line up.
				var i = 1;
				foreach (var routablePoint in inputRoutingPoints)
					domainsRouter.RegisterRoutingSource(routablePoint, i++);
			}
			{
				var i = 1;
				foreach (var routablePoint in outputRoutingPoints)
					domainsRouter.RegisterRoutingDest(routablePoint, i++);
			}
		}
		[
			PartCreationPolicy(CreationPolicy.Shared),
			Export(typeof(IControlsMadiPorts))
		]
		private sealed class MadiPortController : IControlsMadiPorts
		{
			private readonly RoutedDomainNamesServer.Factory factory;

			[ImportingConstructor]
			private MadiPortController(
				[Import]RoutedDomainNamesServer.Factory factory)
			{
				this.factory = factory;
			}
			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver)
			{
				RegisterPort(this.factory, portDriver);
			}
		}
	}
}
