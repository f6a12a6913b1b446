/*
 * Supplies one Blacklight port's channels to connect: the routable inputs or outputs of each
 * primary MADI port's connector, flattened in port order and cut to the connection channel count
 * for the port's sample rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using DspIO;

using PRIRORA.UtilsLib;

namespace Blacklight
{

	internal sealed class ContextLoader : OutlineContextStubLoader
	{

		private readonly PrimaryBlacklightPortDriver blacklightPortDriver;


		public ContextLoader(PrimaryBlacklightPortDriver blacklightPortDriver) {
			this.blacklightPortDriver = blacklightPortDriver;
		}

		public IEnumerable<MenuSerializerRegistryTree> CloseAspectAndTestStream {
			get {
				return TakeConnectionChannels(blacklightPortDriver, GetRoutableInputs);
			}
		}

		public IEnumerable<OutlineFactoryRegistryTree> CloneActionAndTestStream {
			get {
				return TakeConnectionChannels(blacklightPortDriver, GetRoutableOutputs);
			}
		}

		/// <summary>
		/// Lazy: ports, connectors and sample rate are read when the result is enumerated, not when
		/// the property is fetched. E.g. with two connectors of 64 channels each and a count of 64,
		/// only the first connector's channels are taken.
		/// </summary>
		private static IEnumerable<T> TakeConnectionChannels<T>(PrimaryBlacklightPortDriver blacklightPortDriver, Func<MadiConnector, IEnumerable<T>> madiConnectorChannelsFilter) {
			return
				blacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(madiPortDriver => madiConnectorChannelsFilter(madiPortDriver.MadiConnector))
				.Take(blacklightPortDriver.SampleRate.BlacklightConnectionChannelCount());
		}

		private static IEnumerable<LineSerializerRegistryTree> GetRoutableInputs(MadiConnector madiConnector) {
			return madiConnector.AllRoutableInputs;
		}

		private static IEnumerable<MemoryConverterRegistryTree> GetRoutableOutputs(MadiConnector madiConnector) {
			return madiConnector.AllRoutableOutputs;
		}

	}

}
