/*
 * Builds the routing streams that link a Dante device's channels to a TDM terminal for dual domain
 * routing. The constructor fixes the Dante driver, the TDM terminal and the channel configuration,
 * and derives the Dante terminal from the host's ID. BuildAllStreams reads the host sample rate
 * and asks the TDM protocol how many audio channels that rate allows. It pairs TDM and Dante slots
 * in the input range into Dante-to-TDM streams and in the output range into TDM-to-Dante streams.
 * It then adds origin streams for the Dante source audio channels lying before or after the input
 * range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
    public class DeviceTerminalStreamsBuilder : DisposableObject
	{
		public DeviceTerminalStreamsBuilder( DanteDeviceDriver danteDeviceDriver, Terminal tdmTerminal, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration )
		{
			PriroraAssert.Assert( danteDeviceDriver != null, "DeviceTerminalStreamsBuilder: danteDeviceDriver is null" );
            PriroraAssert.Assert( dualDomainDeviceConfiguration != null, "DeviceTerminalStreamsBuilder: dualDomainDeviceConfiguration is null" );
			PriroraAssert.Assert( dualDomainDeviceConfiguration.DualDomainChannelsInputConfiguration != null, "DeviceTerminalStreamsBuilder: dualDomainDeviceConfiguration.DualDomainChannelsInputConfiguration is null" );
			PriroraAssert.Assert( dualDomainDeviceConfiguration.DualDomainChannelsOutputConfiguration != null, "DeviceTerminalStreamsBuilder: dualDomainDeviceConfiguration.DualDomainChannelsOutputConfiguration is null" );
			
			this.danteDeviceDriver = danteDeviceDriver;
			// The Dante half of every slot specifier uses this terminal, built from the driver's
			// host ID.
			danteTerminal = RemoteHostExtensions.BuildDanteTerminal( NetHost.Address.HostID );
			this.tdmTerminal = tdmTerminal;
			deviceConfiguration = dualDomainDeviceConfiguration;
		}

		public IEnumerable<Stream> BuildAllStreams( ISpecifiesLocalHostEnvironment deviceEnvironment, ISpecifiesDualDomainProtocols protocols )
		{
			PriroraAssert.Assert( deviceEnvironment != null, "BuildAllStreams: deviceEnvironment is null" );
			PriroraAssert.Assert( protocols != null, "BuildAllStreams: protocols is null" );

			var hostSampleRate = GetEnvironmentSampleRate( deviceEnvironment );
			// The channel count depends on the sample rate, so the candidate slot range is 1
			// through this count at the current rate.
			var numberOfRoutingChannels = protocols.TdmProtocol.GetChannelCount( (int) hostSampleRate.Rate(), Signals.Audio );
			LogChannelConfigurationInfo( numberOfRoutingChannels, hostSampleRate );

			// Both calls share the same slot range; they differ only in which configuration trims
			// it and which direction the construction method builds.
			IEnumerable< ThroughStream > listenersAndRecords = BuildTerminalStreams( deviceEnvironment, numberOfRoutingChannels, protocols, deviceConfiguration.DualDomainChannelsInputConfiguration, streaming => streaming.CreateDanteToTdmStream() );
			IEnumerable< ThroughStream > transmittersAndPlayers = BuildTerminalStreams( deviceEnvironment, numberOfRoutingChannels, protocols, deviceConfiguration.DualDomainChannelsOutputConfiguration, streaming => streaming.CreateTdmToDanteStream() );
			Stream[] originStreams = BuildOriginStreams();
			IEnumerable< ThroughStream > finalApplicationStreams = new IEnumerable< ThroughStream >[] { listenersAndRecords, transmittersAndPlayers }.Flatten();
			// The queries are lazy. ToArray runs every construction method here, once, so
			// enumerating the returned array does not build streams again.
			var allStreams = new IEnumerable< Stream >[] { finalApplicationStreams, originStreams }.Flatten().ToArray();

			PriroraAssert.Assert( allStreams.All( pair => pair != null ) );
			return allStreams;
		}

		private static SampleRate GetEnvironmentSampleRate( ISpecifiesLocalHostEnvironment deviceEnvironment )
		{
            PriroraAssert.Assert( deviceEnvironment != null, "GetEnvironmentSampleRate: deviceEnvironment is null" );
			// A host without a known sample rate fails the assert, since no channel count can be
			// computed without one.
			var hostSampleRate = deviceEnvironment.SampleRateStatus.SampleRate;
			PriroraAssert.Assert( hostSampleRate.HasValue, "GetEnvironmentSampleRate: hostSampleRate.HasValue false" );
			return hostSampleRate.Value;
		}

		public static TerminalSpecifier BuildTerminalSlotSpecifier( Terminal terminal, short slotNumber, CommunicationsProtocol protocol )
		{
			PriroraAssert.Assert( protocol != null, "BuildTerminalSlotSpecifier: protocol is null" );
			return new TerminalSpecifier( terminal, slotNumber, protocol, Address.FullyMasked );
		}

		private IEnumerable< ThroughStream > BuildTerminalStreams( ISpecifiesLocalHostEnvironment environment, int numberOfRoutingChannels, ISpecifiesDualDomainProtocols protocols, ISpecifiesDualDomainChannelsConfiguration configuration, Func< StreamConfiguration, ThroughStream > constructionMethod )
		{
			// Slots are 1-based. For 64 routing channels and a configuration with offset 8 and
			// count 16, Skip and Take keep slots 9 through 24. Each slot becomes one TDM and one
			// Dante specifier with the same slot number and the local host ID.
			var terminalSpecifiers = from i in Enumerable.Range( 1, numberOfRoutingChannels ).SelectDualDomainRoutingChannels(configuration )
								select (Int16) i into slotNumber
								select new { tdm = BuildTerminalSlotSpecifier( tdmTerminal, slotNumber, protocols.TdmProtocol ), dante = BuildTerminalSlotSpecifier( danteTerminal, slotNumber, protocols.DanteProtocol ) } into specifiers
								select new StreamConfiguration( environment.LocalHostId, specifiers.tdm, specifiers.dante );
			IEnumerable< ThroughStream > streams = terminalSpecifiers.Select( constructionMethod );

			return streams;
		}

		private Stream[] BuildOriginStreams()
		{
            // Only Dante IOs whose address is a source and that carry audio can be origins.
            IEnumerable< DanteDeviceIO > danteIOOrigins = from io in danteDeviceDriver.DanteDeviceIO
				where ((Domain) io.NetIO).Address.IsSource
				where io.NetIO.CarriedSignals.HasBitFlag( Signals.Audio )
				select io;

			// With an input offset of 8 this keeps the first 8 source IOs; with offset 0 and count
			// 16 it keeps the IOs after the first 16.
			IEnumerable< DanteDeviceIO > danteIOOriginsForDualDomainRouting = danteIOOrigins.SelectVirtualTieLinesChannels( deviceConfiguration.DualDomainChannelsInputConfiguration );

			return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange( danteDeviceDriver, danteIOOriginsForDualDomainRouting, Signals.Audio );
		}

		private void LogChannelConfigurationInfo( int routingChannelRange, SampleRate hostSampleRate )
		{
			Host host = NetHost;
			var message = $"Configuring audio streams for dual domain routing across {host.Name} [{host.Classification}][{deviceConfiguration}][Fs={hostSampleRate.ToDescription()}]";
			// Only the input configuration is checked. Offset 8 and count 16 need 24 channels, so
			// a rate giving only 16 logs a warning naming 16 and 24; streams are still built from
			// whatever the range allows.
			int testLength = deviceConfiguration.DualDomainChannelsInputConfiguration.StartingChannelOffset + deviceConfiguration.DualDomainChannelsInputConfiguration.ChannelCount;

			if ( testLength > routingChannelRange )
			{
				trace.TraceEvent( TraceEventType.Warning, 0, "{0}; only {1} channels available ({2} required to meet config).", message, routingChannelRange, testLength );
			}
			else
			{
				trace.TraceEvent( TraceEventType.Information, 0, "{0}.", message );
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource( typeof( DeviceTerminalStreamsBuilder ).Name, SourceLevels.Information );
		
		private const Signals RoutingSignals = Signals.Audio;
        private readonly ISpecifiesDualDomainDevice deviceConfiguration;
		private readonly DanteDeviceDriver danteDeviceDriver;
		private readonly Terminal tdmTerminal;
		private readonly Terminal danteTerminal;
		private Host NetHost => danteDeviceDriver.NetHost;
	}
}
