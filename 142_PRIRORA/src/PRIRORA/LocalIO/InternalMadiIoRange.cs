/*
 * Configures the base MADI range with the audio engine's internal connector, lock-status and
 * redundancy-status indices, the console sample-rate status and automatic TDM, and turns its
 * connectors into router card hosts.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using System.Linq;

namespace PRIRORA.LocalIO
{
	internal sealed class InternalMadiIoRange : MadiIoRange
	{
		private readonly IEnvironment environment;

		public InternalMadiIoRange(IEnvironment environment) : base(AudioEngine.InternalMadiConnectorIndices, AudioEngine.InternalLockStatusIndices, AudioEngine.InternalRedundancyStatusIndices, ConsoleSampleRateStatus.Instance, TdmScheme.Auto)
		{
			this.environment = environment;
		}

		public RouterCardHost[] CreateRouterCardHosts()
		{
			// Each call builds new hosts, one per connector, numbered by the connector's position.
			return base.MadiConnectors.Select((connector, index) => this.CreateRouterCardHost(connector, index)).ToArray<RouterCardHost>();
		}

		private RouterCardHost CreateRouterCardHost(MadiConnector connector, int index)
		{
			return new RouterCardHost(index, this.environment, connector);
		}
	}
}
