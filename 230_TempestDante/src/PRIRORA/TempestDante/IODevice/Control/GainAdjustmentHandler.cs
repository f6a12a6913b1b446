/*
 * Keeps one or more microphone gain parameters consistent with a pad switch, an auto-pad setting
 * and an operating level, whose dB shifts are summed by a GainRangeShiftAccumulator. Whenever that
 * sum changes or the auto-pad setting is applied, the optional callback receives each gain
 * parameter's range, whether auto pad is on and the summed shift. When the user flips the pad, the
 * handler shifts the range itself and sends the pad value and the compensated gains to the host in
 * one batch. ConfigureChannelGainRangeModifiers should run before
 * ConfigureDeviceGainRangeModifiers if the auto-pad device parameter is to get the initial value.
 */
namespace PRIRORA.TempestDante.IODevice.Control {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.IODevice;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.UtilsLib;

	public sealed class GainAdjustmentHandler : HardwareObject {
		private readonly List<DecibelValueDeviceParameter> micGainDeviceParameters;
		private BoolParameter autoPadEnableParameter;
		private SwitchDeviceParameter padDeviceParameter;
		private float padAmountInDecibels;
		private BoolDeviceParameter autopadDeviceParameter;
		private bool padIsEngaged;
		/// <summary>
		/// Called once per gain parameter with its range, the auto-pad flag and the accumulated
		/// shift; when null, no notifications are made.
		/// </summary>
		private readonly Action<DecibelRange, bool, float> rangeAdjustmentAction;
		private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator();
		private readonly object padStateLock = new object();

		public GainAdjustmentHandler(DecibelValueDeviceParameter micGainDeviceParameter, Action<DecibelRange, bool, float> rangeAdjustmentAction = null)
			: this(new List<DecibelValueDeviceParameter> { micGainDeviceParameter }, rangeAdjustmentAction) {
		}

		public GainAdjustmentHandler(IEnumerable<DecibelValueDeviceParameter> micGainDeviceParameters, Action<DecibelRange, bool, float> rangeAdjustmentAction = null) {
			PriroraAssert.Assert(micGainDeviceParameters != null);
			this.rangeAdjustmentAction = rangeAdjustmentAction;
			this.micGainDeviceParameters = new List<DecibelValueDeviceParameter>();
			this.micGainDeviceParameters.AddRange(micGainDeviceParameters);
			this.rangeShiftAccumulator.AccumulatedRangeShiftChanged += this.RangeShiftAccumulatorChanged;
		}

		private bool IsAutoPadEnabled {
			get {
				// The field is copied to a local so that a concurrent Dispose setting it to null
				// cannot fault between the null check and the read.
				BoolParameter parameter = this.autoPadEnableParameter;
				return parameter != null && parameter.GetValue(out bool value) && value;
			}
		}

		public void ConfigureChannelGainRangeModifiers(SwitchDeviceParameter padDeviceParameter, float padAmountInDecibels, BoolDeviceParameter autopadDeviceParameter) {
			this.autopadDeviceParameter = autopadDeviceParameter;
			// Without a pad switch the pad amount stays zero and no switched shift is attached, so
			// the pad compensation in PadPreviewValueUpdated never starts.
			if (padDeviceParameter != null) {
				this.padAmountInDecibels = padAmountInDecibels;
				this.padDeviceParameter = padDeviceParameter;
				this.padDeviceParameter.PreviewValueUpdated += this.PadPreviewValueUpdated;
				this.rangeShiftAccumulator.AttachSwitchedRangeShifter((BoolParameter)padDeviceParameter.NetParameter, this.padAmountInDecibels);
			}
		}

		public void ConfigureDeviceGainRangeModifiers(SwitchDeviceParameter autoPadEnable, IntDeviceParameter operatingLevel) {
			// Removing the old subscription first lets this method be called again without leaving
			// the handler subscribed twice.
			if (this.autoPadEnableParameter != null) {
				this.autoPadEnableParameter.ValueUpdated -= this.AutoPadEnableValueUpdated;
			}

			if (autoPadEnable != null) {
				this.autoPadEnableParameter = autoPadEnable.NetParameter as BoolParameter;
				if (this.autoPadEnableParameter != null) {
					// Mirrors the device-level setting onto the channel's auto-pad parameter,
					// which is only stored if ConfigureChannelGainRangeModifiers has already run.
					this.autopadDeviceParameter?.RequestSetValue(this.autoPadEnableParameter.Value);
					this.autoPadEnableParameter.ValueUpdated += this.AutoPadEnableValueUpdated;
				}
			}

			if (operatingLevel != null) {
				// A second call with an operating level throws InvalidOperationException, because
				// the accumulator accepts only one continuous offsetter.
				this.rangeShiftAccumulator.SetContinuousRangeOffsetter<int>(operatingLevel.NetParameter as IntParameter);
			}

			this.rangeShiftAccumulator.SwitchedRangeShiftingIsSuspended = this.IsAutoPadEnabled;
			// Called explicitly because the callback also carries the auto-pad flag, which can
			// change while the summed shift stays the same and the accumulator raises no event.
			this.NotifyRangeAdjustment();
		}

		private void HandleAutoPadEnableChanged() {
			if (this.autopadDeviceParameter != null) {
				this.autopadDeviceParameter.RequestSetValue(this.autoPadEnableParameter.Value);
			}

			// Changing suspension may already notify through the accumulator event, so the call
			// below can notify a second time.
			this.rangeShiftAccumulator.SwitchedRangeShiftingIsSuspended = this.IsAutoPadEnabled;
			this.NotifyRangeAdjustment();
		}

		private void NotifyRangeAdjustment() {
			if (this.rangeAdjustmentAction == null) {
				return;
			}

			foreach (DecibelValueDeviceParameter parameter in this.micGainDeviceParameters) {
				this.rangeAdjustmentAction(parameter.Range, this.IsAutoPadEnabled, this.rangeShiftAccumulator.AccumulatedRangeShift);
			}
		}

		private void PadPreviewValueUpdated(object sender, ParameterValueUpdatedPreviewEventArgs<bool> eventArgs) {
			bool padStateChanged;
			// The lock keeps the read-compare-write atomic; padIsEngaged is updated even when the
			// method returns early, so it always holds the latest previewed value.
			lock (this.padStateLock) {
				bool previousPadState = this.padIsEngaged;
				this.padIsEngaged = eventArgs.Value;
				padStateChanged = this.padIsEngaged != previousPadState;
			}

			// Only a change not coming from the native value, not raised on a monitored thread,
			// and made while auto pad is off counts as a user request to compensate.
			bool isUserRequest = !eventArgs.UpdatingFromNativeValue
				&& !ThreadContextProviderManager.Instance.ThreadContextProvider.IsOnAnyMonitoredThread()
				&& !this.IsAutoPadEnabled;
			if (!padStateChanged || !isUserRequest) {
				return;
			}

			List<ParameterValueForHost<object>> valuesForHost = new List<ParameterValueForHost<object>>();
			if (eventArgs.WillPushOutToDevice) {
				valuesForHost.Add(new ParameterValueForHost<object> {
					Parameter = this.padDeviceParameter,
					ValueManager = ((ISupportsConMonValueManager)this.padDeviceParameter)?.ConMonValueManager,
					FormattedValue = eventArgs.Value
				});
			}

			foreach (DecibelValueDeviceParameter gainParameter in this.micGainDeviceParameters) {
				if (gainParameter.IsReadOnly) {
					continue;
				}

				if (!(gainParameter.Value is float currentGain)) {
					continue;
				}

				ISupportsConMonValueManager supportsValueManager = gainParameter as ISupportsConMonValueManager;
				if (supportsValueManager == null) {
					continue;
				}

				// Example: with a 20 dB pad and a gain of -10 dB, engaging requests 10 dB and
				// disengaging requests -30 dB.
				float adjustedGain = currentGain + (this.padIsEngaged ? this.padAmountInDecibels : -this.padAmountInDecibels);
				valuesForHost.Add(new ParameterValueForHost<object> {
					Parameter = gainParameter,
					ValueManager = supportsValueManager.ConMonValueManager,
					FormattedValue = adjustedGain
				});
				gainParameter.BlockSetRequestsWhileRangeChanges(true);
			}

			// The forced state shifts the range before the pad parameter's own value update
			// arrives; that later event finds the switch already counted and changes nothing.
			this.rangeShiftAccumulator.ForceSwitchedRangeShiftParameterState((BoolParameter)this.padDeviceParameter.NetParameter, this.padIsEngaged);
			// The pad entry fails this filter because its value is a bool, so only the gains are
			// unblocked and requested, after the range has been shifted.
			foreach (KeyValuePair<DecibelValueDeviceParameter, float> gainValue in valuesForHost
				.Where(value => value.Parameter is DecibelValueDeviceParameter && value.FormattedValue is float)
				.Select(value => new KeyValuePair<DecibelValueDeviceParameter, float>(value.Parameter as DecibelValueDeviceParameter, (float)value.FormattedValue))) {
				gainValue.Key.BlockSetRequestsWhileRangeChanges(false);
				gainValue.Key.RequestSetValue(gainValue.Value, false);
			}

			// Clearing the flag stops the pad value from going out on its own, since it is already
			// in the batch sent next.
			eventArgs.WillPushOutToDevice = false;
			SlavedToRenraTroDeviceComponentExtensions.Instance.SetValuesInHost<object>(valuesForHost);
		}

		private void AutoPadEnableValueUpdated(object sender, ParameterValueEventArgs<bool> eventArgs) {
			this.HandleAutoPadEnableChanged();
		}

		private void RangeShiftAccumulatorChanged(object sender, EventArgs eventArgs) {
			this.NotifyRangeAdjustment();
		}

		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					// Disposing the accumulator first clears its event, so no range notification
					// reaches this handler during teardown.
					GainRangeShiftAccumulator accumulator = this.rangeShiftAccumulator;
					if (accumulator != null) {
						accumulator.Dispose();
						this.rangeShiftAccumulator = null;
					}

					if (this.padDeviceParameter != null) {
						this.padDeviceParameter.PreviewValueUpdated -= this.PadPreviewValueUpdated;
					}

					this.micGainDeviceParameters.Clear();
					if (this.autoPadEnableParameter != null) {
						this.autoPadEnableParameter.ValueUpdated -= this.AutoPadEnableValueUpdated;
						this.autoPadEnableParameter = null;
					}
				}
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
