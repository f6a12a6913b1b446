/*
 * Computes how many VTLs one Blacklight bridge port may still use in one signal-flow direction:
 * the accessible TDM channel count minus the highest channel usage among the matching Dante
 * directions, floored at zero. The constructor connects it to two sources, a TDM channel count
 * reporter and the port's dual-domain usage reporter. It recomputes MaximumVtls whenever either
 * source raises its change event. If no usage reporter exists for the port, only the TDM event is
 * subscribed and no initial computation is made.
 */
using System.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using System;
using System.Collections.Generic;
using PRIRORA.DualDomainRouting;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.BulkIO.GenericControl;
using System.Linq;
using BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
	public sealed class BlacklightBridgeMaxPermittedVtlsReporter
		: MaxPermittedVtlsReporter
	{
		#region ctor

		public BlacklightBridgeMaxPermittedVtlsReporter(
			int port,
			IProvidesBlacklightBridgeMadiResources madiResourcesProvider,
			BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter,
			SignalFlows signalFlows
		)
		{
			// The channel count reporter is constructed with port-1, whereas the usage reporter
			// below is looked up with port unchanged.
			_registryResolver = new BlacklightBridgeMaximumAccessibleTdmChannelCountReporter(
				port-1,
				madiResourcesProvider
			);
			_dir = signalFlows;

			_ddrReporter = dualDomainResourcesUsageReporter
				.TryGetBlacklightBridgeDeviceUsageReporter(port);

			// This is subscribed before the null check, so TDM changes still trigger a refresh
			// without a usage reporter; HighestDdrCount then yields 0 and MaximumVtls equals the
			// full TDM count.
			_registryResolver.MaximumAccessibleTdmChannelsChanged +=
				OnMaximumAccessibleTdmChannelsChanged;

			if (_ddrReporter == null)
			{
				_tracer.TraceEvent(
					TraceEventType.Error,
					0,
					$"Could not get a DualDomainResourceUsageReporter for port {port}"
				);
			}
			else
			{
				_ddrReporter.UsageChanged +=
					OnUsageChanged;
				// The initial computation sets MaximumVtls before any event fires.
				RefreshMaximumVtls();
			}
		}
		#endregion

		#region implementation of MaxPermittedVtlsReporter
		protected override uint HighestDdrCount
		{
			get
			{
				if (_ddrReporter == null)
				{
					_tracer.TraceEvent(
						TraceEventType.Error,
						0,
						"Could not report highest DDR count: no DualDomainResourceUsageReporter"
					);
					return 0;
				}

				// Keeps the usage entries whose direction key passes _dir.HasBitFlag and takes the
				// largest ChannelsInUse among them; at least one entry must match, since Max over
				// an empty value sequence throws.
				return _ddrReporter.Usage.BandwidthUsageByDanteDirection
					.Where(u => MatchesSignalFlows(u))
					.Select(u => u.Value.ChannelsInUse)
					.Max();
			}
		}
		#region Logic dealing with decoder/encoder channel asymmetry
		protected override void RefreshMaximumVtls()
		{
			uint rxChannels = _registryResolver.MaximumAccessibleTdmChannels;
			uint maxDdr = HighestDdrCount;

			// Subtracts only when the result stays positive, so the unsigned arithmetic cannot
			// wrap: 64 TDM channels with 16 in use give 48, while 64 with 70 in use give 0.
			MaximumVtls = (uint)(rxChannels > maxDdr
				? rxChannels - maxDdr
				: 0);
		}

		private bool MatchesSignalFlows(
			KeyValuePair<SignalFlows, BandwidthUsage> candidate
		)
		{
			return _dir.HasBitFlag(candidate.Key);
		}
		#endregion

		#endregion

		#region Private fields
		private readonly BlacklightBridgeMaximumAccessibleTdmChannelCountReporter _registryResolver;
		private readonly BlacklightBridgeDeviceResourcesUsageReporter _ddrReporter;
		private readonly SignalFlows _dir;
		private static readonly SeverityTraceSource _tracer = new SeverityTraceSource(
			 "BlacklightBridgeMaxPermittedVtlsReporter"
		);
		#endregion

		#region Private methods
		private void OnMaximumAccessibleTdmChannelsChanged(
			object sender,
			EventArgs e
		)
		{
			RefreshMaximumVtls();
		}

		private void OnUsageChanged(
			object sender,
			EventArgs e
		)
		{
			RefreshMaximumVtls();
		}
		#endregion
	}
}
