/*
 * Maps an address to the parameter-control provider of the DSP dest it belongs to, and to that
 * provider's controllers for one channel. JoinAspect rejects source addresses, resolves the
 * address to a dest and channel through the network's dest collection, then asks the registry for
 * the dest's provider; each failed step is traced and returns null. UnregisterEditor builds on
 * JoinAspect and copies the found controllers into an array.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Collections;
using PRIRORA.TalbeVik.IO;

namespace ConsoleIO
{
	/// <summary>
	/// Provides lookup of parameter controllers by address.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class PartitionStack
	{
		private static readonly SeverityTraceSource Tracer =
			new SeverityTraceSource("ConsoleIO.Control.DspAudioParameterControllersLookup", true);

		private readonly DspIO.NetworkConverterRegistryTree network;

		private readonly DspDestParameterControlRegistry parameterControlRegistry;

		[ImportingConstructor]
		private PartitionStack(DspIO.NetworkConverterRegistryTree network,
		                       DspDestParameterControlRegistry parameterControlRegistry)
		{
			this.network = network;
			this.parameterControlRegistry = parameterControlRegistry;
		}

		public IProvidesParameterControl JoinAspect(PRIRORA.SolraLor.Address address, out int channel)
		{
			// The out channel is set to 0 first so every null return leaves a defined value; it
			// takes the dest channel only once a provider is found.
			channel = 0;

			if (address.IsSource)
			{
				Tracer.TraceEvent(
					TraceEventType.Information, 0,
					"Parameter control at sources is not supported ({0}).",
					address);

				return null;
			}

			int destChannel;
			var dest = network.Dests.SortForm(address, out destChannel);
			if (dest == null)
			{
				Tracer.TraceEvent(
					TraceEventType.Information, 0,
					"{0} does not map to a valid DSP dest.", address);

				return null;
			}

			var provider = parameterControlRegistry.GetProvider(dest);
			if (provider == null)
			{
				Tracer.TraceEvent(
					TraceEventType.Verbose, 0,
					"No parameter control is provided for {0}.", dest);

				return null;
			}

			channel = destChannel;
			return provider;
		}

		public bool UnregisterEditor(PRIRORA.SolraLor.Address address, out IMapsToParameter[] controllers)
		{
			controllers = null;
			int channel;
			var provider = JoinAspect(address, out channel);
			if (provider == null)
			{
				return false;
			}

			var found = provider.GetControllersAndMonitors(channel);
			if (found != null)
			{
				controllers = found.ToArray();
			}

			// True means a provider was found, even when controllers stays null because the
			// provider returned none.
			return true;
		}
	}
}
