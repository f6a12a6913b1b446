/*
 * Drives one analogue input channel of a slot: the constructor gathers the channel's gain,
 * compensated gain, pad and auto-pad parameters into a gain adjustment handler, then attaches
 * read-only handlers for audition, mic mode and auto-pad plus a local ownership enforcer, and
 * refreshes the name last. Each parameter property looks up its AnalogueInputParameterId and
 * asserts the result is non-null. SortToolboxAndReplaceDomain is the only way to create instances,
 * because the constructor is private. The device driver reads IncreaseBuilderAndReplaceDomain and
 * OverloadFlagParameters to wire its device-wide aggregates, and Dispose releases every helper
 * before the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Driver for one analogue input channel: gain and compensated gain, the pad and
	/// auto-pad switches, auto-pad read-only handling and local ownership.
	/// </summary>
	internal sealed class UncompensatedInputChannelDriver : InputChannelDriver<AnalogueInputParameterId>, IOwnable, IGainChannel
	{
		#region private static fields
		/// <summary>
		/// Shared by every channel instance and returned by Trace.
		/// </summary>
		private static readonly SeverityTraceSource trace = 
			new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");
		#endregion
		
		#region private fields
		/// <summary>
		/// Handles the range logic for both gain parameters; disposed in Dispose.
		/// </summary>
		private readonly GainAdjustmentHandler gainAdjustmentHandler;

		/// <summary>
		/// Held only as IDisposable because this class needs nothing from it except disposal.
		/// </summary>
		private readonly IDisposable auditionReadOnlyHandler;
		private readonly IDisposable micModeReadOnlyHandler;
		/// <summary>
		/// Kept typed, unlike the two handlers above, so RegisterGainSwitch can hand it a switch
		/// after construction.
		/// </summary>
		private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadReadOnlyHandler;
		private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;
		#endregion
		
		/// <summary>
		/// The helpers are built from parameters read through the asserting properties, so they run
		/// only after the base constructor has set up slot and channel.
		/// </summary>
		private UncompensatedInputChannelDriver(
			Slot slot, 
			int channelIndex)
			: base(slot, channelIndex)
		{
			// Both gain parameters share one handler, with MicGain.ConfigureMicGainRange passed as
			// the range setup routine.
			this.gainAdjustmentHandler = new GainAdjustmentHandler(
				new List<DecibelValueDeviceParameter>
				{
					this.Gain,
					this.CompensatedGainParameter
				},
				MicGain.ConfigureMicGainRange);

			// The pad and auto-pad switches modify the channel gain range; -20f is the offset
			// passed with the pad switch.
			this.gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
				this.PadParameter, 
				-20f,
				this.AutoPadParameter);

			// Each read-only handler receives the whole driver rather than single parameters.
			this.auditionReadOnlyHandler = 
				new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
			
			this.micModeReadOnlyHandler = 
				new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

			this.autoPadReadOnlyHandler = 
				new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);

			// The enforcer supplies the context returned by IOwnable.OwnershipContext.
			this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

			// Runs after every helper exists, as the last step of construction.
			this.RefreshName();
		}
		
		/// <summary>
		/// Creates one driver per channel with indices starting at 1: count 8 yields indices 1 to
		/// 8, and count 0 yields an empty array.
		/// </summary>
		public static UncompensatedInputChannelDriver[] 
			SortToolboxAndReplaceDomain(
				Slot slot,
				UInt16 count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");

			UncompensatedInputChannelDriver[] returnValue = 
				Enumerable.Range(1, count)
				          .Select(index => new UncompensatedInputChannelDriver(slot, index))
				          .ToArray();

			PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

			PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, d => d != null), 
				"One or more result entries are null.");

			return returnValue;
		}

		/// <summary>
		/// The parameter properties below all follow the same pattern: typed lookup by id, then a
		/// non-null assert.
		/// </summary>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(
					AnalogueInputParameterId.Name);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		public override StringDeviceParameter LabelParameter
		{
			get
			{
				StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(
					AnalogueInputParameterId.Label);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		/// <summary>
		/// Also the first of the two parameters handed to the gain adjustment handler.
		/// </summary>
		public GainDeviceParameter Gain
		{
			get
			{
				GainDeviceParameter parameter = this.GetDeviceParameter<GainDeviceParameter>(
					AnalogueInputParameterId.MicGain);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		/// <summary>
		/// Always yields exactly one handler, the one built in the constructor.
		/// </summary>
		IEnumerable<GainAdjustmentHandler> IGainChannel.GainAdjustmentHandlers
		{
			get
			{
				yield return this.gainAdjustmentHandler;
			}
		}

		/// <summary>
		/// Only forwards the switch to the auto-pad read-only handler; this class's own
		/// AutoPadParameter is not involved here.
		/// </summary>
		void IGainChannel.RegisterGainSwitch(SwitchDeviceParameter autoPadParameter)
		{
			this.autoPadReadOnlyHandler.SetAutoPadParameter(autoPadParameter);
		}

		private CompensatedGainDeviceParameter CompensatedGainParameter
		{
			get
			{
				CompensatedGainDeviceParameter parameter = this.GetDeviceParameter<CompensatedGainDeviceParameter>(
					AnalogueInputParameterId.MicGainCompensationPoint);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		private SwitchDeviceParameter PadParameter
		{
			get
			{
				SwitchDeviceParameter parameter = this.GetDeviceParameter<SwitchDeviceParameter>(
					AnalogueInputParameterId.Pad);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		private SwitchDeviceParameter AutoPadParameter
		{
			get
			{
				SwitchDeviceParameter parameter = this.GetDeviceParameter<SwitchDeviceParameter>(
					AnalogueInputParameterId.AutoPadEnable);

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		/// <summary>
		/// Mode is read on every access, so the result follows the current mode: Mic gives
		/// ResetMicGainCompensation, and any other mode gives ResetLineGainCompensation.
		/// </summary>
		public ResetGainCompensationDeviceParameter IncreaseBuilderAndReplaceDomain
		{
			get
			{
				ResetGainCompensationDeviceParameter parameter;

				// The mode parameter's raw Value is cast to AnalogueInputMode before the
				// comparison.
				if ((AnalogueInputMode)this.GetDeviceParameter<AnalogueInputModeDeviceParameter>(
					    AnalogueInputParameterId.Mode).Value == AnalogueInputMode.Mic)
				{
					parameter =
						this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
							AnalogueInputParameterId.ResetMicGainCompensation);
				}
				else
				{
					parameter =
						this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
							AnalogueInputParameterId.ResetLineGainCompensation);
				}

				PriroraAssert.Assert(parameter != null);

				return parameter;
			}
		}

		/// <summary>
		/// The channel's signal overload flag and its latching clip flags, which the device rolls up
		/// into its overload parameter (written from that caller; no file held it). A flag the
		/// device's contract does not offer is left out.
		/// </summary>
		public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters
		{
			// Builds a new array on each access, with SignalOverloadFlagParameter coming from the
			// base channel driver.
			get
			{
				return new BoolDeviceParameter<bool>[]
				{
					this.SignalOverloadFlagParameter,
					this.GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.UncompensatedSignalClipFlag),
					this.GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.CompensatedSignalClipFlag)
				}.WhereNotNull();
			}
		}

		/// <summary>
		/// Prefix used to form this channel's parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "DanteStageBox.AnalogueInput.";

		public override SeverityTraceSource Trace
		{
			get
			{
				return UncompensatedInputChannelDriver.trace;
			}
		}

		#region IOwnable implementation
		IOwnershipContext IOwnable.OwnershipContext
		{
			get
			{
				return this.ownershipEnforcer.OwnershipContext;
			}
		}
		#endregion

		/// <summary>
		/// The finally block ensures base.Dispose runs even if releasing one of the helpers throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.autoPadReadOnlyHandler.Dispose();
					this.micModeReadOnlyHandler.Dispose();
					this.auditionReadOnlyHandler.Dispose();
					this.ownershipEnforcer.Dispose();
					this.gainAdjustmentHandler.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
