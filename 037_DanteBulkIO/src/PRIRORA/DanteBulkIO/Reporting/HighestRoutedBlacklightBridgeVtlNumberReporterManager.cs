/*
 * Creates one destination reporter and one source reporter for every Blacklight card port, then
 * hands them out by port number and signal flow. MEF shares a single instance of the manager, so
 * every importer gets the same reporters. Each reporter is built around the routes reporter that
 * the injected collection holds for that port's index.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteBulkIO.Reporting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HighestRoutedBlacklightBridgeVtlNumberReporterManager
    {
        #region Constructors
        [ImportingConstructor]
        public HighestRoutedBlacklightBridgeVtlNumberReporterManager(
            BlacklightBridgeVtlRoutesReporterCollection blacklightBridgeVtlRoutesReporterCollection)
        {
            m_blacklightBridgeVtlRoutesReporterCollection = blacklightBridgeVtlRoutesReporterCollection;

            m_reporters = new LookupByIndexAndSignalFlows<HighestRoutedBlacklightBridgeVtlNumberReporter>();

            // Both signal flows are registered for every port, so GetReporter can serve either
            // flow for any port listed here.
            foreach (var index in AssignerRegularity.PerBlacklightCard.AllRegulars())
            {
                CheckComponent(index, SignalFlows.Destination);
                CheckComponent(index, SignalFlows.Source);
            }
        }
        #endregion

        public HighestRoutedBlacklightBridgeVtlNumberReporter GetReporter(int portNumber, SignalFlows signalFlows)
        {
            var reporter = m_reporters.TryGetItem(portNumber, signalFlows);
            return reporter;
        }

        /// <summary>
        /// The port number is turned into a collection index for the lookup, but the reporter is
        /// stored under the port number itself.
        /// </summary>
        private void CheckComponent(int portNumber, SignalFlows signalFlows)
        {
            var index = AssignerRegularity.PerBlacklightCard.ToIndex(portNumber);
            var blacklightBridgeVtlRoutesReporter = m_blacklightBridgeVtlRoutesReporterCollection[index];
            // A port with no routes reporter fails this assertion before any reporter is added for
            // it.
            PriroraAssert.Assert(blacklightBridgeVtlRoutesReporter != null, "VtlRoutesReporter is null.");

            if (signalFlows == SignalFlows.Destination)
            {
                m_reporters.Add(new HighestRoutedBlacklightBridgeDestVtlNumberReporter(
                    blacklightBridgeVtlRoutesReporter), portNumber, SignalFlows.Destination);
            }
            else if (signalFlows == SignalFlows.Source)
            {
                m_reporters.Add(new HighestRoutedBlacklightBridgeSourceVtlNumberReporter(
                    blacklightBridgeVtlRoutesReporter), portNumber, SignalFlows.Source);
            }
            else
            {
                // Only Destination and Source are handled; any other value stops construction with
                // an exception.
                throw new System.InvalidOperationException("Invalid SignalFlows.");
            }
        }

        readonly BlacklightBridgeVtlRoutesReporterCollection m_blacklightBridgeVtlRoutesReporterCollection;
        readonly LookupByIndexAndSignalFlows<HighestRoutedBlacklightBridgeVtlNumberReporter> m_reporters;
    }
}
