/*
 * Exposes a per-port Blacklight bridge virtual tie line count as an assignable integer function
 * whose allowed range follows two reporters: the lower bound tracks the highest routed VTL number
 * and the upper bound tracks the maximum permitted VTLs. The constructor subscribes to both
 * reporters and forces one range update, then each reporter event re-runs UpdateGroupedMinMax. A
 * port mode control resets the count to zero when its display changes, and UpdateHardware only
 * raises CountChanged so listeners re-read Count.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace LiveAudioServer
{

	[Flags]
	public enum StoreSetConditionSet
	{
		wrapperLength = 0,
		wrapperAvailable = 1,
		nextHandler = 2,
		nextMessage = 4,
	}

	public class ActivitySerializerConditionSet : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
	{
		/// <summary>
		/// Seeds minimumCount and is also the fallback lower bound when no routed VTL number is
		/// reported.
		/// </summary>
		const UInt16 MinimumVtls = 0;

		static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.ActivitySerializerConditionSet", SourceLevels.Information);
		readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter;
		readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter;
		uint minimumCount;
		uint maximumCount;
		static readonly string[] DisplayNames = new[] { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

		#region Outputs
		static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlow)
		{
			// Bit 0 of the signal flow picks the prefix: an odd value yields
			// "OutputBlacklightBridgeVirtualTieLineCount", an even value
			// "InputBlacklightBridgeVirtualTieLineCount".
			return new FunctionId((((int) signalFlow & 0x01) == 0x01? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount", AssignerRegularity.Port, portNumber);
		}
		public int BlacklightPortNumber { get { return GenericAssignerFunction.Regular; } }
		/// <summary>
		/// Casts the current value to UInt16, so values above 65535 would not survive the
		/// conversion.
		/// </summary>
		UInt16 IProvidesVirtualTieLineCount.Count { get { return (UInt16)CurrentIntValue; } }
		public event EventHandler CountChanged;
		protected void OnCountChanged()
		{
			CountChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Nothing is written to a device here; the change is only announced through CountChanged.
		/// </summary>
		protected override void UpdateHardware()
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateHardware received for port {0}", BlacklightPortNumber));
			OnCountChanged();
		}

		#endregion

		public ActivitySerializerConditionSet(Int32 portNumber, SignalFlows signalFlow, BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter)
			: base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls, Double.NaN, Double.NaN)
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Creating function for blacklight port {0} with VTL count min {1} and max {2}", portNumber, MinimumVtls, maxPermittedVtlsReporter.MaximumVtls));
			this.maxPermittedVtlsReporter = maxPermittedVtlsReporter;
			this.highestRoutedVtlReporter = highestRoutedVtlReporter;
			this.minimumCount = MinimumVtls;
			this.maximumCount = maxPermittedVtlsReporter.MaximumVtls;
			SetFunctions(new KnobGenericAssignerFunction(CreateFunctionId(portNumber,signalFlow), DisplayAs.Real, DisplayNames, this),
						new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ChannelStorage),
						new NoGenericGrouping(this));

			this.maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
			highestRoutedVtlReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;
			//Update group min and max.
			UpdateGroupedMinMax(true);
			RegisterPortModeControl(portNumber, signalFlow);
		}

		void RegisterPortModeControl(Int32 portNumber, SignalFlows signalFlow)
		{
			AutoEventAssignerControl portModeControl = new AutoEventAssignerControl(signalFlow.ToString() + "VtlGenFuncBlacklightPortModeControl", AssignerRegularity.Port, portNumber);
			portModeControl.DisplayChanged += OnPortModeDisplayChanged;
			// Links the control to the port's "ConfiguredBlacklightPortMode" function so mode
			// changes reach OnPortModeDisplayChanged.
			Assigner.TheAssigner.AssignByName(portModeControl, "ConfiguredBlacklightPortMode", AssignerRegularity.Port, portNumber);
		}

		/// <summary>
		/// Example: stored range 0..64 and highest routed becomes 12, so minimumCount turns to 12
		/// and SetGroupedMinMax(12, 64) runs, keeping the count from going below routed lines.
		/// </summary>
		void UpdateGroupedMinMax(Boolean force)
		{
			// A null report (nothing routed) falls back to MinimumVtls, 0.
			var highestRouted = highestRoutedVtlReporter.NumberOfHighestRoutedVtl ?? MinimumVtls;
			var maximumPermitted = maxPermittedVtlsReporter.MaximumVtls;

			var changed = false;
			if (minimumCount != highestRouted)
			{
				minimumCount = highestRouted;
				changed = true;
			}
			if (maximumCount != maximumPermitted)
			{
				maximumCount = maximumPermitted;
				changed = true;
			}

			// Without force, reports that leave both bounds unchanged skip the SetGroupedMinMax
			// call.
			if (!force && !changed) { return; }

			Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Setting grouped min max for VTL to {0} and {1} (value: {2}).", minimumCount, maximumCount, CurrentIntValue));
			SetGroupedMinMax(minimumCount, maximumCount);
		}

		void OnMaximumVtlsChanged(Object sender, EventArgs e)
		{
			//Update group min and max.
			UpdateGroupedMinMax(false);
		}

		void OnHighestRoutedVtlChanged(Object sender, EventArgs e)
		{
			//Update group min and max.
			UpdateGroupedMinMax(false);
		}

		void OnPortModeDisplayChanged(Object sender, EventArgs e)
		{
			// Display changes carrying any other argument type leave the value untouched.
			if (!(e is EnumValueEventArgs<BlacklightPortMode>)) { return; }

			var resetValue = new RealValueEventArgs(0);
			SetValue(resetValue, false, FunctionNewValueOrigin.ActualFunction);
		}
	}


}
