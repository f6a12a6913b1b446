/*
 * Reports the maximum number of VTLs allowed for one port and signal flow. The value is the port's
 * maximum accessible TDM channel count minus the highest channel usage among the Dante directions
 * that match the flows, and it never goes below zero. The value is recalculated whenever either
 * the TDM count reporter or the usage reporter raises a change.
 */
namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    using DanteBulkIO;
    using global::PRIRORA.DualDomainRouting;
    using global::PRIRORA.DualDomainRouting.Reporting;
    using SolraLor;
    using NetworkTypes;
    using Severity;
    using PRIRORA.UtilsLib;
    using BulkIO.GenericControl;
    using BlacklightIIBridge.DualDomain.Reporting;
    using System;
    using System.Linq;
    using System.Diagnostics;

    public sealed class BlacklightBridgeMaxPermittedVtlsReporter : MaxPermittedVtlsReporter
    {
        #region constructors 
        private readonly BlacklightBridgeMaximumAccessibleTdmChannelCountReporter _maximumAccessibleTdmChannelCountReporter;
        private readonly BlacklightBridgeDeviceResourcesUsageReporter _blacklightBridgeDeviceResourcesUsageReporter;
        private readonly SignalFlows _signalFlows;
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("BlacklightBridgeMaxPermittedVtlsReporter");

        public BlacklightBridgeMaxPermittedVtlsReporter(
            int port,
            IProvidesBlacklightBridgeMadiResources madiResourcesProvider,
            BlacklightBridgeResourcesUsageReportersProvider dualDomainResourcesUsageReporter,
            SignalFlows signalFlows
            )
        {
            // The TDM channel count reporter takes port minus one, while the usage reporter lookup
            // below uses the port unchanged.
            int blacklightPortNumber = port - 1;

            _maximumAccessibleTdmChannelCountReporter = new BlacklightBridgeMaximumAccessibleTdmChannelCountReporter(blacklightPortNumber, madiResourcesProvider);
            _signalFlows = signalFlows;
            _blacklightBridgeDeviceResourcesUsageReporter = dualDomainResourcesUsageReporter.TryGetBlacklightBridgeDeviceUsageReporter(port);

            // This subscription is made before the null check, so when the usage reporter is
            // missing, TDM changes still trigger refreshes, and those see a highest count of 0.
            _maximumAccessibleTdmChannelCountReporter.MaximumAccessibleTdmChannelsChanged += OnMaximumAccessibleTdmChannelsChanged;
            if (_blacklightBridgeDeviceResourcesUsageReporter == null)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Could not get a DualDomainResourceUsageReporter for port {0}", port);
                // Returning here skips the usage subscription and the initial refresh, so
                // MaximumVtls stays unset until a TDM change arrives.
                return;
            }

            _blacklightBridgeDeviceResourcesUsageReporter.UsageChanged += OnUsageChanged;
            RefreshMaximumVtls();
        }
        
        private void OnMaximumAccessibleTdmChannelsChanged(object sender, EventArgs e)
        {
            RefreshMaximumVtls();
        }

        private void OnUsageChanged(object sender, EventArgs e)
        {
            RefreshMaximumVtls();
        }
        #endregion constructors

        protected override uint HighestDdrCount
        {
            get
            {
                if (_blacklightBridgeDeviceResourcesUsageReporter == null)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Could not report highest DDR count: no DualDomainResourceUsageReporter");
                    {
                        return 0;
                    }
                }
                // Only directions whose key is set in the signal flows are counted. If none match,
                // Max throws on the empty sequence.
                return _blacklightBridgeDeviceResourcesUsageReporter.Usage.BandwidthUsageByDanteDirection
                    .Where(usage => _signalFlows.HasBitFlag(usage.Key))
                    .Select(x => x.Value.ChannelsInUse).Max();
            }
        }

        protected override void RefreshMaximumVtls()
        {

            ushort maximumAccessibleTdmChannels = _maximumAccessibleTdmChannelCountReporter.MaximumAccessibleTdmChannels;
            uint highestDdrCount = HighestDdrCount;
            // The comparison avoids unsigned wraparound in the subtraction. For example, 64
            // accessible and 40 in use give 24, while 40 accessible and 64 in use give 0.
            MaximumVtls = (uint)(maximumAccessibleTdmChannels > highestDdrCount
                ? maximumAccessibleTdmChannels - highestDdrCount
                : 0);
        }

    }
}
