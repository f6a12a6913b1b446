/*
 * Defines a generic function that holds an integer virtual tie line count for one bridge port and
 * one signal flow, plus a flags enum. The constructor registers a knob, showfile storage and
 * no-grouping behaviour with a range of 0 to the reporter's permitted maximum. It then subscribes
 * to two reporter events that keep the grouped minimum equal to the highest routed VTL and the
 * grouped maximum equal to the permitted maximum. A change of the configured port mode resets the
 * value to 0. Each hardware update raises CountChanged so that consumers read the new count.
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
	public class ComponentInfoEditorSerializer : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
	{
		/// <summary>
		/// This lower bound is used for the base range, for the initial grouped minimum and as the
		/// fallback when no VTL is routed.
		/// </summary>
		private const ushort MinimumVtlCount = 0;

		private readonly BlacklightBridgeMaxPermittedVtlsReporter _maxPermittedVtlsReporter;
		private readonly HighestRoutedBlacklightBridgeVtlNumberReporter _highestRoutedVtlReporter;

		/// <summary>
		/// These cache the bounds last passed to SetGroupedMinMax, so reporter events that bring no
		/// change can be ignored.
		/// </summary>
		private uint _groupedMin;
		private uint _groupedMax;

		/// <summary>
		/// Names that are handed to the knob function as-is.
		/// </summary>
		private static readonly string[] ChildOptions =
		{
			"BVC",
			"BLIIB VTL count",
			"Blacklight II Bridge Virtual Tie Lines Count"
		};

		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource(
				"LiveAudioServer.ComponentInfoEditorSerializer", SourceLevels.Information);

		public ComponentInfoEditorSerializer(int bridgeRegularChannel, SignalFlows signalFlows,
			BlacklightBridgeMaxPermittedVtlsReporter permittedReporter, HighestRoutedBlacklightBridgeVtlNumberReporter routedReporter)
			:
				base(new RealValueEventArgs(), 0, permittedReporter.MaximumVtls)
		{
			Log.TraceEvent(TraceEventType.Verbose, 0,
				$"Creating function for blacklight port {bridgeRegularChannel} with VTL count min " +
				$"{MinimumVtlCount} and max {permittedReporter.MaximumVtls}");
			_maxPermittedVtlsReporter = permittedReporter;
			_highestRoutedVtlReporter = routedReporter;
			_groupedMin = MinimumVtlCount;
			_groupedMax = permittedReporter.MaximumVtls;

			FunctionId functionId = CreateFunctionId(bridgeRegularChannel, signalFlows);

			SetFunctions(
				new KnobGenericAssignerFunction(functionId,
					DisplayAs.Decils,
					ChildOptions,
					this),
				new ShowfileStorageGenericStorage(this),
				new NoGenericGrouping(this)
			);

			_maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;

			_highestRoutedVtlReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;

			// The fields were just set to the same values, so without forcing the call could see
			// no change and SetGroupedMinMax would never run.
			UpdateGroupedMinMax(true);
			ConnectPortModeControl(bridgeRegularChannel, signalFlows);
		}

		public int BlacklightPortNumber => GenericAssignerFunction.Regular;

		/// <summary>
		/// The explicit interface member exposes the current integer value as a ushort count.
		/// </summary>
		ushort IProvidesVirtualTieLineCount.Count => (ushort)CurrentIntValue;

		public event EventHandler CountChanged;
		protected void OnCountChanged()
		{
			CountChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The only hardware side effect here is notifying CountChanged listeners.
		/// </summary>
		protected override void UpdateHardware()
		{
			Log.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(UpdateHardware)} received for port {BlacklightPortNumber}");
			OnCountChanged();
		}

		private void ConnectPortModeControl(int bridgeRegularChannel, SignalFlows signalFlows)
		{
			// Concatenation uses the enum's name, so SignalFlows.Output gives
			// "OutputVtlGenFuncBlacklightPortModeControl".
			var portModeControl = new AutoEventAssignerControl(signalFlows + "VtlGenFuncBlacklightPortModeControl", AssignerRegularity.BridgeIndex, bridgeRegularChannel, 0);

			portModeControl.DisplayChanged += OnPortModeDisplayChanged;
			// Binding to the "ConfiguredBlacklightPortMode" function by name is what routes port
			// mode display changes to OnPortModeDisplayChanged.
			Assigner.TheAssigner.AssignByName(portModeControl, "ConfiguredBlacklightPortMode", AssignerRegularity.BridgeIndex, bridgeRegularChannel, 0, AssignerFunctionLocation.PrimaryFile);
		}

		private void UpdateGroupedMinMax(bool force)
		{
			// A null reading means no VTL is routed, and it is treated as 0.
			ushort highestRoutedVtl = _highestRoutedVtlReporter.NumberOfHighestRoutedVtl ?? MinimumVtlCount;
			uint maximumVtls = _maxPermittedVtlsReporter.MaximumVtls;
			bool changed = false;
			if (_groupedMin != highestRoutedVtl)
			{
				_groupedMin = highestRoutedVtl;
				changed = true;
			}

			if (_groupedMax != maximumVtls)
			{
				_groupedMax = maximumVtls;
				changed = true;
			}

			// Unless the call is forced, unchanged bounds skip both the trace and the call into
			// the base class.
			if (!force && !changed)
				return;
			Log.TraceEvent(TraceEventType.Verbose, 0,
				$"Setting grouped min max for VTL to {_groupedMin} and {_groupedMax} (value: {CurrentIntValue}).");
			SetGroupedMinMax(_groupedMin, _groupedMax);
		}

		private static FunctionId CreateFunctionId(
			int bridgeRegularChannel, SignalFlows signalFlows)
		{
			// This is a bit test, so any value with the Output bit set, including combined flags,
			// gives the "Output" prefix. Every other value gives "Input".
			return new FunctionId(((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount",
				AssignerRegularity.BridgeIndex, bridgeRegularChannel, 0);
		}

		private void OnMaximumVtlsChanged(object sender, EventArgs e)
		{
			UpdateGroupedMinMax(false);
		}

		private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
		{
			UpdateGroupedMinMax(false);
		}

		private void OnPortModeDisplayChanged(object sender, EventArgs e)
		{
			// Only enum-valued port mode events reset the count to 0. Events with other argument
			// types are ignored.
			if (e is EnumValueEventArgs<BlacklightPortMode>)
			{
				SetValue(new RealValueEventArgs(0),
					false,
					FunctionNewValueOrigin.Channel);
			}
		}
	}

	/// <summary>
	/// Each named value is a distinct power of two, so values can be combined bitwise; None sets no
	/// bit.
	/// </summary>
	[Flags]
	public enum DeploymentInfoEditorSerializer : int
	{
		None = 0,
		First = 1,
		Second = 2,
		Third = 4,
	}
}
