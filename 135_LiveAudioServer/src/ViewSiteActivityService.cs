/*
 * When constructed, builds one virtual tie line count object for each Blacklight port and signal
 * flow, output and input alike. Lookups use port number and flow. Each object is paired with two
 * reporters from the injected reporter managers for that port and flow: the maximum-permitted-VTL
 * reporter and the highest-routed-VTL reporter. If either reporter is missing, an error is traced
 * and that port and flow get no entry.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ViewSiteActivityService : IProvidesBlacklightBridgeVirtualTieLineCountManager
	{
		private static readonly SeverityTraceSource Trace =
			new SeverityTraceSource(typeof(ViewSiteActivityService).FullName);

		private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxVtlsReporterManager;
		private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedReporterManager;
		/// <summary>
		/// Keyed by port number and signal flow, and filled only in the constructor.
		/// </summary>
		private readonly LookupByIndexAndSignalFlows<XmlFileListActivityService> tieLineCounts;

		[ImportingConstructor]
		public ViewSiteActivityService(BlacklightBridgeMaxPermittedVtlsReporterManager maxVtlsReporterManager,
			HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedReporterManager)
		{
			this.maxVtlsReporterManager = maxVtlsReporterManager;
			this.highestRoutedReporterManager = highestRoutedReporterManager;

			tieLineCounts = new LookupByIndexAndSignalFlows<XmlFileListActivityService>();
			foreach (int portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
			{
				AddTieLineCount(portNumber, SignalFlows.Output);
				AddTieLineCount(portNumber, SignalFlows.Input);
			}
		}

		/// <summary>
		/// Gets the current virtual tie line count per Blacklight port number and signal flow.
		/// </summary>
		public IProvidesBlacklightBridgeVirtualTieLineCount
			GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
		{
			// A port and flow whose reporters were missing at construction has no entry, and
			// entries are never added later, so this returns whatever TryGetItem gives for a
			// missing key.
			return tieLineCounts.TryGetItem(portNumber, signalFlows);
		}

		/// <summary>
		/// Both reporters must be found before anything is added, so no count object is ever
		/// created with only one reporter.
		/// </summary>
		private void AddTieLineCount(int portNumber, SignalFlows signalFlows)
		{
			BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter = maxVtlsReporterManager.
				GetReporter(portNumber, signalFlows);
			if (maxVtlsReporter == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)VectorTableActivityService.categoryHeader,
					"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {0}, SignalFlows {1}",
					portNumber, signalFlows);
				return;
			}

			HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedReporter = highestRoutedReporterManager.
				GetReporter(portNumber, signalFlows);
			if (highestRoutedReporter == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, (int)VectorTableActivityService.categoryHeader,
					"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {0}, SignalFlows {1}",
					portNumber, signalFlows);
				return;
			}

			tieLineCounts.Add(
				new XmlFileListActivityService(portNumber, signalFlows, maxVtlsReporter, highestRoutedReporter),
				portNumber, signalFlows);
		}
	}
}
