/*
 * Exported as a bridge init component, this class reuses the base TDM connection auto-builder and
 * feeds it the configured bridge device detector and the local-host connection factory. Its
 * overrides give the base class its own trace source and map a remote device host to a terminal.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.Utils;
using PRIRORA.SolraLor;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Routing;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;

using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;


namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeBlacklightConnectionsAutoBuilder :
		TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
	{
		public const int TxAudioConnectionChannelId = 1;

		private readonly SeverityTraceSource trace = new SeverityTraceSource(
			"BridgeBlacklightConnectionsAutoBuilder",
			SourceLevels.Information);


		[ImportingConstructor]
		public BridgeBlacklightConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector configuredDevices,
			LocalHostBlacklightConnectionFactory connectionFactory)
			: base(configuredDevices, connectionFactory)
		{
		}


		protected override SeverityTraceSource Trace
		{
			get
			{
				return this.trace;
			}
		}


		protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
		{
			// A default host id is rejected by assertion. Any other host maps to a terminal on
			// fixed channel 1, so every remote device gets the same channel id.
			PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
			return new Terminal(remoteDeviceHostId, TxAudioConnectionChannelId);
		}
	}
}
