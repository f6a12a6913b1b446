/*
 * Registers numbered routing names for a primary MADI port of the main DSP core. When composition
 * calls the shared port controller for a port, it builds a names server from a port context and
 * the port's routable inputs and outputs. It then registers each source and destination with a
 * 1-based index. The context supplies the regularity and the 1-based host and port numbers that
 * qualify every function id, and it reports no slave servers.
 */
namespace LiveAudioServer
{
	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.ConsoleRouting;
	using PRIRORA.ConsoleRouting.RemoteClientSupport;
	using PRIRORA.DspIO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RoutingEngine.IO;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;


	/// <summary>
	/// Defines the routing names used by the console.
	/// </summary>
	internal static class MadiRoutingNames
	{

		#region Nested Types

		private sealed class MadiPortContext : RoutedDomainNamesServer.IContext
		{
			#region Constructors

			public MadiPortContext(MadiPortDriver driver)
			{
				regularity = driver.Host.Regularity;
				// Host and port indexes are zero-based, so both are shifted to 1-based numbers;
				// host index 0 and port index 2 become host 1 and port 3.
				hostNumber = driver.Host.Index + 1;
				portNumber = driver.IndexOnHost + 1;
			}

			#endregion

			#region Implementation of RoutedDomainNamesServer.IContext

			IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
			{
				get { yield break; }
			}

			FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
			{
				// A name "Input" with number 4 gives the id text "Input 4", qualified by
				// regularity, host and port.
				return new FunctionId(name + " " + number, regularity, hostNumber, portNumber);
			}

			#endregion

			#region Fields

			private readonly AssignerRegularity regularity;
			private readonly int hostNumber;
			private readonly int portNumber;

			#endregion
		}

		[Export(typeof(IControlsMadiPorts))]
		[PartCreationPolicy(CreationPolicy.Shared)]
		private sealed class MadiPortNamesController : IControlsMadiPorts
		{
			[ImportingConstructor]
			private MadiPortNamesController([Import]RoutedDomainNamesServer.Factory serverFactory)
			{
				this.serverFactory = serverFactory;
			}

			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver sender)
			{
				RegisterPortNames(serverFactory, sender);
			}

			private readonly RoutedDomainNamesServer.Factory serverFactory;
		}

		#endregion Nested Types

		#region Static Methods

		private static void RegisterPortNames(RoutedDomainNamesServer.Factory serverFactory, MainDspCorePrimaryMadiPortDriver driver)
		{
			var context = new MadiPortContext(driver);
			var madiConnector = driver.MadiPortNetDomains.MadiConnector;
			var inputs = madiConnector.AllRoutableInputs;
			var outputs = madiConnector.AllRoutableOutputs;
			// This Select overload passes each item's zero-based position, and the point builders
			// turn it into the 1-based number that matches the registration indexes below.
			var group = serverFactory.Build(context, inputs.Select(BuildInputPoint), outputs.Select(BuildOutputPoint));
			
			var index = 1;
			foreach (var input in inputs)
				group.RegisterRoutingSource(input, index++);
			index = 1;
			foreach (var input in outputs)
				group.RegisterRoutingDest(input, index++);
		}

		private static NamedRoutePoint BuildInputPoint(RoutableDspCardInput input, int index)
		{
			return NamedRoutePoint.BuildFromRoutable(input, index + 1);
		}

		private static NamedRoutePoint BuildOutputPoint(RoutableDspCardOutput output, int index)
		{
			return NamedRoutePoint.BuildFromRoutable(output, index + 1);
		}

		#endregion Static Methods
	}
}
