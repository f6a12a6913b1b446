/*
 * Creates one driver object per analogue input channel of a slot and exposes that channel's device
 * parameters through its base class and several interfaces. Instances come only from the static
 * factory, which numbers channels one after another from a start id. Taking and applying snapshots
 * is passed to shared extension methods, which work through the channel's enumerated parameter
 * collection. The gain-compensation reset that is exposed depends on the current mode value, and
 * disposal releases the owned handlers and subscriptions before the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	///     Driver for uncompensated input channels
	/// </summary>
	internal sealed class WindowStackSymbolSite
		: FunctionEditorSymbolSite,
			IOwnable,
			AspectTreeSymbolSite,
			ISnapshottable<AnalogueInputParameterId>,
			ISnapshottable
	{
		#region Diagnostic Fields

		/// <summary>
		/// Static, so every channel driver shares one trace source; each instance returns it
		/// through the Trace override.
		/// </summary>
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

		#endregion

		#region Construction

		/// <summary>
		///     Creates the channel driver instances.
		/// </summary>
		/// <param name="slot">The slot.</param>
		/// <param name="id">Id</param>
		/// <param name="count">
		///     The number of channels. This value determines the creation of the device's children
		///     driver instances.
		/// </param>
		public static WindowStackSymbolSite[] LoadBuilderAndSaveStream(Slot slot, ushort id, ushort count)
		{
			// Every driver is bound to this slot, so it must be present before any channel is
			// built.
			PriroraAssert.Assert (slot != null, "slot != null");

			// Channels are numbered from id, so an id of 1 and a count of 4 give drivers for
			// channels 1, 2, 3 and 4. A count of zero gives an empty array.
			WindowStackSymbolSite[] drivers =
				Enumerable.Range(id, count)
					.Select(channel => new WindowStackSymbolSite(slot, channel)).ToArray();

			// These checks confirm one non-null driver per requested channel; because both inputs
			// are ushort, the count can never be negative and id plus count stays well inside int.
			PriroraAssert.Assert(drivers.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert (
				PriroraAssert.ForAll (drivers, v => v != null),
				"One or more result entries are null.");

			return drivers;
		}

		/// <summary>
		/// Private, so drivers can only be made through the factory; the slot and the int channel
		/// number go straight to the base class.
		/// </summary>
		private WindowStackSymbolSite(Slot slot, int channel)
			: base(slot, channel)
		{
		}

		#endregion

		#region FunctionEditorSymbolSite Overrides

		protected override string ParameterNamePrefix => "DanteStageBox.AnalogueInput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			// Returns the stored builder field as it is; nothing here creates or caches a new one.
			return parametersBuilder;
		}

		#endregion

		#region Snapshotting

		/// <summary>
		/// Explicit implementation, so it is reachable only through the generic snapshot interface
		/// that the extension methods below rely on.
		/// </summary>
		EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters
		{
			get
			{
				return snapshotParameters;
			}
		}

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// Fixes the parameter id type to AnalogueInputParameterId, so the snapshot covers the
			// collection exposed above.
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<AnalogueInputParameterId>(this);
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			// The extension's bool result is passed back unchanged.
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<AnalogueInputParameterId>(this, snapshot);
		}

		#endregion

		#region Parameter Accessors

		public override StringDeviceParameter NameParameter => nameParameter;

		public override StringDeviceParameter LabelParameter => labelParameter;


		/// <summary>
		/// Reachable only through AspectTreeSymbolSite; it returns the general gain field, which is
		/// kept apart from the line gain below.
		/// </summary>
		GainDeviceParameter AspectTreeSymbolSite.CheckOutlineAndSaveStream
		{
			get { return gainParameter; }
		}


		internal GainDeviceParameter LineGainParameter
		{
			get { return lineGainParameter; }
			private set { lineGainParameter = value; }
		}


		public BoolDeviceParameter<bool> HideTeltanexAndSaveStream => switchParameter;

		public EnumDeviceParameter<AnalogueInputMode> BuildTextFileAndSaveStream => modeParameter;

		IEnumerable<GainAdjustmentHandler> AspectTreeSymbolSite.ClearWindowAndSaveStream
		{
			get
			{
				// As an iterator this yields exactly one handler, and it reads the field each time
				// enumeration starts, not when the property is read.
				yield return gainAdjustmentHandler;
			}
		}

		void AspectTreeSymbolSite.FreeSymbolAndSaveStream(SwitchDeviceParameter parameter)
		{
		}

		private CompensatedGainDeviceParameter MicGainCompensationPointParameter
		{
			get { return micGainCompensationPointParameter; }
			set { micGainCompensationPointParameter = value; }
		}

		private SwitchDeviceParameter PadParameter
		{
			get { return padParameter; }
			set { padParameter = value; }
		}

		private SwitchDeviceParameter AutoPadParameter
		{
			get { return autoPadParameter; }
			set { autoPadParameter = value; }
		}

		public ResetGainCompensationDeviceParameter OpenSolutionAndSaveStream
		{
			get
			{
				// A mode value of Line selects the line reset parameter; any other mode value
				// selects the mic reset parameter.
				ResetGainCompensationDeviceParameter resetParameter =
					(AnalogueInputMode) modeParameter.Value == AnalogueInputMode.Line
						? lineResetGainCompensationParameter
						: micResetGainCompensationParameter;
				// The assert catches a mode whose chosen reset parameter has not been set.
				PriroraAssert.Assert(resetParameter != null);
				return resetParameter;
			}
		}

		/// <summary>
		/// Each read builds a new two-element array, with the overload flag first and the latching
		/// flag second.
		/// </summary>
		public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream => new BoolDeviceParameter<bool>[]
		{
			signalOverloadFlagParameter, latchingFlagParameter
		};

		/// <summary>
		/// Unlike the mode-dependent reset property above, this returns both reset parameters, line
		/// first, whatever the mode is.
		/// </summary>
		public IEnumerable<BoolDeviceParameter<bool>> CloseConnectionAndSaveStream => new BoolDeviceParameter<bool>[]
		{
			lineResetGainCompensationParameter, micResetGainCompensationParameter
		};

		public override SeverityTraceSource Trace => trace;

		/// <summary>
		/// The ownership context comes from the enforcer, which is released together with the
		/// driver.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

		#endregion

		#region HardwareObject Overrides

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Owned objects are released only when disposing is true: the auto-pad handler,
				// both subscriptions, the ownership enforcer and then the gain handler.
				if (disposing)
				{
					autoPadHandler.Dispose();
					secondarySubscription.Dispose();
					subscription.Dispose();
					ownershipEnforcer.Dispose();
					gainAdjustmentHandler.Dispose();
				}
			}
			finally
			{
				// Placed in finally so that the base class is disposed even if one of the releases
				// above throws.
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Private

		#region Construction Fields

		private IBuildsRenraTroDeviceParameters parametersBuilder;

		#endregion

		#region Device Parameter Declarations and Initialization

		#region (Output)

		private SwitchDeviceParameter switchParameter;

		#endregion

		#region Analogue Input Driver Parameters

		private AnalogueInputModeDeviceParameter modeParameter;

		private SignalOverloadFlagDeviceParameter signalOverloadFlagParameter;

		private LatchingFlagDeviceParameter latchingFlagParameter;

		/// <summary>
		/// There is one reset parameter for each mode, and the mode-dependent property picks
		/// between them.
		/// </summary>
		private ResetGainCompensationDeviceParameter lineResetGainCompensationParameter, micResetGainCompensationParameter;

		private GainAdjustmentHandler gainAdjustmentHandler;

		private IDisposable subscription;

		private IDisposable secondarySubscription;

		private AutoPadReadOnlyHandler autoPadHandler;

		private LocalOwnershipEnforcer ownershipEnforcer;

		#endregion Analogue Input Driver Parameters

		#region Snapshottable Declarations and Initialization

		/// <summary>
		/// Holds the collection that the explicit SnapshotParameters property hands to the snapshot
		/// extension methods.
		/// </summary>
		private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;

		#endregion

		#endregion

		private StringDeviceParameter nameParameter;
		private StringDeviceParameter labelParameter;

		private GainDeviceParameter gainParameter,
			lineGainParameter;

		private CompensatedGainDeviceParameter micGainCompensationPointParameter;

		private SwitchDeviceParameter padParameter;

		private SwitchDeviceParameter autoPadParameter;

		#endregion
	}
}
