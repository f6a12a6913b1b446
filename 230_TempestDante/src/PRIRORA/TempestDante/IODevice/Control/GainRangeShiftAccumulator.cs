/*
 * Sums dB shifts for a gain range from one continuous offsetter, whose numeric parameter value is
 * taken as dB, and from any number of bool switches, each adding its fixed amount while on.
 * AccumulatedRangeShift holds the sum, and AccumulatedRangeShiftChanged fires when it changes. The
 * switched part can be suspended, which drops it to zero while still tracking which switches are
 * on, so resuming restores it. Every update runs under one lock and raises the event while that
 * lock is held, so subscribers run inside it.
 */
namespace PRIRORA.TempestDante.IODevice.Control {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.IODevice;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.UtilsLib;

	public class GainRangeShiftAccumulator : HardwareObject {
		/// <summary>
		/// Guards both offset fields, the switch collections and the suspension flag.
		/// </summary>
		private readonly object latchWillSetMicGainValue = new object();

		public GainRangeShiftAccumulator() {
		}

		public float AccumulatedRangeShift {
			get {
				return this.accumulatedRangeShift;
			}

			private set {
				// Any difference larger than float.Epsilon counts as a change, so the event fires
				// only when the stored sum actually moves.
				if (Math.Abs(this.accumulatedRangeShift - value) > float.Epsilon) {
					this.accumulatedRangeShift = value;
					this.AccumulatedRangeShiftChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool SwitchedRangeShiftingIsSuspended {
			get {
				// Read without taking the lock.
				return this.switchedRangeShiftingIsSuspended;
			}

			set {
				lock (this.latchWillSetMicGainValue) {
					if (this.switchedRangeShiftingIsSuspended != value) {
						this.switchedRangeShiftingIsSuspended = value;
						this.UpdateAccumulatedRangeShift();
					}
				}
			}
		}

		private void UpdateGainRangeShiftOffset() {
			// Example: an operating level of 4 plus a 20 dB switch that is on gives 24; with
			// switching suspended the sum is 4.
			this.AccumulatedRangeShift = this.privateGainRangeShiftOffset + this.privateSwitchedRangeShiftOffset;
		}

		public void SetContinuousRangeOffsetter<TValue>(Parameter<TValue> parameter) where TValue : IConvertible {
			PriroraAssert.Assert(parameter != null);
			lock (this.latchWillSetMicGainValue) {
				if (this.continuousOffsetParameter != null) {
					// Only one continuous offsetter can be set for the accumulator's lifetime;
					// there is no way to replace it.
					throw new InvalidOperationException("A continuous range offsetter has already been set.");
				}

				this.continuousOffsetParameter = parameter;
				parameter.ValueUpdated += this.ContinuousRangeOffsetValueUpdated<TValue>;
				parameter.IsEnabledChanged += this.ContinuousRangeOffsetterEnabledChanged<TValue>;
				// The closure keeps the typed parameter and generic handlers, since the field
				// holds only the untyped Parameter and Dispose cannot name TValue.
				this.continuousOffsetUnsubscribe = () => {
					parameter.ValueUpdated -= this.ContinuousRangeOffsetValueUpdated<TValue>;
					parameter.IsEnabledChanged -= this.ContinuousRangeOffsetterEnabledChanged<TValue>;
				};
				// Takes the current value at once so the sum is correct before the first update
				// event.
				this.ComputeContinuousRangeShiftOffset(parameter);
			}
		}

		private void ComputeContinuousRangeShiftOffset<TValue>(Parameter<TValue> parameter) where TValue : IConvertible {
			PriroraAssert.Assert(parameter != null);
			// When no value can be read, the previous continuous offset stays in place.
			if (!parameter.GetValue(out TValue value)) {
				return;
			}

			// Any IConvertible value is read as dB; an integer value of 4 becomes 4.0f.
			this.privateGainRangeShiftOffset = (float)Convert.ToDouble(value);
			this.UpdateGainRangeShiftOffset();
		}

		private void ContinuousRangeOffsetValueUpdated<TValue>(object sender, ParameterValueEventArgs<TValue> eventArgs) where TValue : IConvertible {
			lock (this.latchWillSetMicGainValue) {
				this.privateGainRangeShiftOffset = (float)Convert.ToDouble(eventArgs.Value);
				this.UpdateGainRangeShiftOffset();
			}
		}

		/// <summary>Attaches a switchable range offsetter to the gain handler.</summary>
		/// <param name="switchedOffsetParameter">The switch that triggers the offset. If this parameter has a true value, the offset is added to the range.</param>
		/// <param name="offsetAmount">The offset to apply if the parameter has a true value.</param>
		public void AttachSwitchedRangeShifter(Parameter<bool> switchedOffsetParameter, float offsetAmount) {
			PriroraAssert.Assert(switchedOffsetParameter != null);
			lock (this.latchWillSetMicGainValue) {
				if (this.switchedOffsets == null) {
					this.switchedOffsets = new Dictionary<Parameter<bool>, float>();
				}

				// Re-attaching the same switch replaces its amount and keeps a single ValueUpdated
				// subscription.
				if (!this.switchedOffsets.ContainsKey(switchedOffsetParameter)) {
					switchedOffsetParameter.ValueUpdated += this.SwitchedRangeShiftValueUpdated;
				}

				this.switchedOffsets[switchedOffsetParameter] = offsetAmount;
				// A switch that is already on when attached counts at once.
				if (switchedOffsetParameter.GetValue(out bool value) && value) {
					if (this.switchedParametersInOn == null) {
						this.switchedParametersInOn = new List<Parameter<bool>> { switchedOffsetParameter };
					} else if (!this.switchedParametersInOn.Contains(switchedOffsetParameter)) {
						this.switchedParametersInOn.Add(switchedOffsetParameter);
					}
				}

				this.UpdateAccumulatedRangeShift();
			}
		}

		private void SwitchedRangeShiftValueUpdated(object sender, ParameterValueEventArgs<bool> eventArgs) {
			Parameter<bool> parameter = sender as Parameter<bool>;
			PriroraAssert.Assert(parameter != null);
			lock (this.latchWillSetMicGainValue) {
				if (this.switchedOffsets == null) {
					return;
				}

				// Updates from switches that were never attached are ignored.
				if (!this.switchedOffsets.ContainsKey(parameter)) {
					return;
				}

				this.UpdateSwitchedRangeOffsetCollection(parameter);
			}
		}

		/// <summary>
		/// Takes the same lock as the event path.
		/// </summary>
		public void ForceSwitchedRangeShiftParameterState(Parameter<bool> switchedOffsetParameter, bool forcedValue) {
			// Uses the forced value instead of the parameter's own, so the sum can change before
			// the parameter reports its new state; a switch forced on is looked up in
			// switchedOffsets when summing, so it has to have been attached first.
			lock (this.latchWillSetMicGainValue) {
				this.UpdateSwitchedRangeOffsetCollection(switchedOffsetParameter, forcedValue);
			}
		}

		/// <summary>
		/// Returns without recomputing when the value cannot be read or the switch's on-list
		/// membership does not change, so repeating the same state raises no event.
		/// </summary>
		private void UpdateSwitchedRangeOffsetCollection(Parameter<bool> switchedOffsetParameter, bool? forcedValue = null) {
			PriroraAssert.Assert(switchedOffsetParameter != null);
			bool switchedOffsetParameterValue;
			if (forcedValue.HasValue) {
				switchedOffsetParameterValue = forcedValue.Value;
			} else {
				if (!switchedOffsetParameter.GetValue(out switchedOffsetParameterValue)) {
					return;
				}
			}

			if (switchedOffsetParameterValue) {
				if (this.switchedParametersInOn == null) {
					this.switchedParametersInOn = new List<Parameter<bool>> { switchedOffsetParameter };
				} else {
					if (this.switchedParametersInOn.Contains(switchedOffsetParameter)) {
						return;
					} else {
						this.switchedParametersInOn.Add(switchedOffsetParameter);
					}
				}
			} else {
				if (this.switchedParametersInOn != null) {
					if (!this.switchedParametersInOn.Remove(switchedOffsetParameter)) {
						return;
					}
				} else {
					return;
				}
			}

			this.UpdateAccumulatedRangeShift();
		}

		private void UpdateAccumulatedRangeShift() {
			// Each on switch adds its attached amount; suspension and a null on-list both give
			// zero for the switched part.
			this.privateSwitchedRangeShiftOffset = this.SwitchedRangeShiftingIsSuspended ? 0 : (this.switchedParametersInOn == null ? 0 : this.switchedParametersInOn.Sum(parameter => this.switchedOffsets[parameter]));
			this.UpdateGainRangeShiftOffset();
		}


		public event EventHandler AccumulatedRangeShiftChanged;

		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					lock (this.latchWillSetMicGainValue) {
						// Subscribers are cleared first so none of the unsubscribe steps below can
						// notify anyone.
						this.AccumulatedRangeShiftChanged = null;
						this.continuousOffsetUnsubscribe?.Invoke();
						this.continuousOffsetUnsubscribe = null;
						if (this.switchedOffsets != null) {
							foreach (Parameter<bool> parameter in this.switchedOffsets.Keys) {
								parameter.ValueUpdated -= this.SwitchedRangeShiftValueUpdated;
							}

							this.switchedOffsets.Clear();
						}

						if (this.switchedParametersInOn != null) {
							this.switchedParametersInOn.Clear();
						}
					}
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		private Parameter continuousOffsetParameter;
		private Action continuousOffsetUnsubscribe;
		private float privateGainRangeShiftOffset;
		private Dictionary<Parameter<bool>, float> switchedOffsets;

		private List<Parameter<bool>> switchedParametersInOn;
		private float privateSwitchedRangeShiftOffset;
		private float accumulatedRangeShift;
		private bool switchedRangeShiftingIsSuspended;

		/// <summary>
		/// Re-reads the parameter's value whenever its enabled state changes.
		/// </summary>
		private void ContinuousRangeOffsetterEnabledChanged<TValue>(object sender, EventArgs eventArgs) where TValue : IConvertible {
			lock (this.latchWillSetMicGainValue) {
				this.ComputeContinuousRangeShiftOffset((Parameter<TValue>)sender);
			}
		}
	}
}
