/*
 * A numeric generic function that holds the virtual tie line count for one Blacklight port and
 * signal flow. It is shown as a linear knob, stored with the routing engine's showfile and never
 * grouped. Two reporters set its allowed range: the highest routed VTL number is the lower bound
 * and the maximum permitted VTLs is the upper bound. A change event from either reporter rechecks
 * the range and sends it through SetGroupedMinMax only if it changed. When the base class calls
 * UpdateHardware, CountChanged is raised, and readers see the value as a ushort Count.
 */
using System;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer
{
	public class XmlFileListActivityService : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount,
		IProvidesVirtualTieLineCount
	{
		/// <summary>
		/// The minimum number of Virtual Tie Lines that can be configured.
		/// </summary>
		private const ushort MinimumVtlCount = 0;

		private static readonly SeverityTraceSource Trace =
			new SeverityTraceSource(typeof(XmlFileListActivityService).FullName, System.Diagnostics.SourceLevels.Information);

		private static readonly string[] Names = new[] { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

		private readonly BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter;
		private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedReporter;
		/// <summary>
		/// These hold the last range applied and are compared with the reporter values to detect a
		/// change.
		/// </summary>
		private uint minimumVtls;
		private uint maximumVtls;

		public XmlFileListActivityService(int portNumber, SignalFlows signalFlows,
			BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedReporter)
			: base(new RealValueEventArgs(), MinimumVtlCount, maxVtlsReporter.MaximumVtls, double.NaN, double.NaN)
		{
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
				(int)VectorTableActivityService.categoryHeader,
				"Creating function for blacklight port {0} with VTL count min {1} and max {2}",
				portNumber, MinimumVtlCount, maxVtlsReporter.MaximumVtls);

			this.maxVtlsReporter = maxVtlsReporter;
			this.highestRoutedReporter = highestRoutedReporter;

			minimumVtls = MinimumVtlCount;
			maximumVtls = maxVtlsReporter.MaximumVtls;

			FunctionId functionId = CreateFunctionId(portNumber, signalFlows);
			SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.LinearKnob, Names, this, false,
				ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.Unitless),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.RoutingEngine),
				new NoGenericGrouping(this));

			this.maxVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
			this.highestRoutedReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;

			// Forced, so the range is applied once even when a highest routed value of 0 and the
			// current maximum leave nothing different from the starting values.
			UpdateMinMax(true);
		}

		public int BlacklightPortNumber
		{
			get { return GenericAssignerFunction.Regular; }
		}

		ushort IProvidesVirtualTieLineCount.Count
		{
			// The current integer value is narrowed to ushort for this interface.
			get { return (ushort)CurrentIntValue; }
		}

		public event EventHandler CountChanged;

		protected void OnCountChanged()
		{
			CountChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void UpdateHardware()
		{
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)VectorTableActivityService.categoryHeader,
				"UpdateHardware received for port {0}", BlacklightPortNumber);

			OnCountChanged();
		}

		private void UpdateMinMax(bool force)
		{
			// A null highest routed number is treated as 0, which allows the count to go down to
			// 0.
			ushort highestRoutedVtl = highestRoutedReporter.NumberOfHighestRoutedVtl ?? 0;
			uint maximumPermittedVtls = maxVtlsReporter.MaximumVtls;
			bool changed = false;

			if (minimumVtls != highestRoutedVtl)
			{
				minimumVtls = highestRoutedVtl;
				changed = true;
			}

			if (maximumVtls != maximumPermittedVtls)
			{
				maximumVtls = maximumPermittedVtls;
				changed = true;
			}

			// Example: if only the maximum changes, from 64 to 32, changed is true and the range 0
			// to 32 is applied.
			if (!force && !changed)
			{
				return;
			}

			Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)VectorTableActivityService.categoryHeader,
				"Setting grouped min max for VTL to {0} and {1} (value: {2}).", minimumVtls,
				maximumVtls, CurrentIntValue);

			SetGroupedMinMax(minimumVtls, maximumVtls);
		}

		private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlows)
		{
			// Only bit 0 of the signal flow value is tested: when it is set the ID starts with
			// Output, otherwise with Input.
			return new FunctionId((((sbyte)signalFlows & 1) == 1 ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount",
				AssignerRegularity.BlacklightPort, portNumber, 0);
		}

		/// <summary>
		/// Both reporter handlers pass false, so the range is sent again only after a real change.
		/// </summary>
		private void OnMaximumVtlsChanged(object sender, EventArgs e)
		{
			UpdateMinMax(false);
		}

		private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
		{
			UpdateMinMax(false);
		}
	}
}
