/*
 * Registers routing names for the inputs and outputs of a MADI port. The shared registrar is
 * exported for IControlsMadiPorts, and for each port it is given it calls RegisterPortNames. That
 * method builds a names server from the connector's routable inputs and outputs and then registers
 * every input and output with a channel number. MadiPortContext supplies that server's function
 * ids from the port's host and its position on the host, and it reports no slaves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DspIO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	internal static class MadiPortRoutedNames
	{
		private static void RegisterPortNames(RoutedDomainNamesServer.Factory builder, MainDspCorePrimaryMadiPortDriver madiPort)
		{
			var context = new MadiPortContext(madiPort);

			MadiConnector connector = madiPort.MadiPortNetDomains.MadiConnector;

			LineSerializerRegistryTree[] routableInputs = connector.AllRoutableInputs;
			MemoryConverterRegistryTree[] routableOutputs = connector.AllRoutableOutputs;

			// Route points are numbered from one by adding one to each zero-based Select index,
			// which matches the channel numbers registered below.
			RoutedDomainNamesServer namesBuilder = builder.Build(
				context,

				routableInputs.Select((routable, index) => NamedRoutePoint.BuildFromRoutable(routable, index + 1)),

				routableOutputs.Select((routable, index) => NamedRoutePoint.BuildFromRoutable(routable, index + 1)),

				null);

			// Inputs and outputs are numbered separately. With three inputs and two outputs, the
			// inputs get 1, 2 and 3, and the outputs restart at 1 and 2.
			int channelNumber = 1;

			foreach (var routableInput in routableInputs)
			{
				namesBuilder.RegisterRoutingSource(routableInput, channelNumber++);
			}

			channelNumber = 1;

			foreach (MemoryConverterRegistryTree routableOutput in routableOutputs)
			{
				namesBuilder.RegisterRoutingDest(routableOutput, channelNumber++);
			}
		}

		[Export(typeof(IControlsMadiPorts))]
		[PartCreationPolicy(CreationPolicy.Shared)]
		private sealed class MadiPortNamesRegistrar : IControlsMadiPorts
		{
			private readonly RoutedDomainNamesServer.Factory _builder;

			[ImportingConstructor]
			private MadiPortNamesRegistrar([Import] RoutedDomainNamesServer.Factory builder)
			{
				_builder = builder;
			}

			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver madiPort)
			{
				RegisterPortNames(_builder, madiPort);
			}
		}
		private class MadiPortContext : RoutedDomainNamesServer.IContext
		{
			private readonly AssignerRegularity _headerDataRegularity;
			private readonly int _gressGroup;
			private readonly int _localIndex;

			public MadiPortContext(MadiPortDriver madiPort)
			{
				_headerDataRegularity = madiPort.Host.Regularity;
				// Zero-based positions become one-based, so host index 0 and port index 0 both
				// give 1.
				_gressGroup = madiPort.Host.Index + 1;
				_localIndex = madiPort.IndexOnHost + 1;
			}

			IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
			{
				get
				{
					// An empty sequence, since a MADI port context has no slaves.
					yield break;
				}
			}

			FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
			{
				// The index is appended after a space, so the name "X" with index 4 gives "X 4".
				return new FunctionId(
					name + " " + index,
					_headerDataRegularity,
					_gressGroup,
					_localIndex);
			}
		}
	}
}
