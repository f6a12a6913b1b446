using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner {
	/// <summary>
	/// Real assigner control which also handles effective values.
	/// </summary>
	public class EffectiveRealAssignerControlViewModel : RealAssignerControlViewModel {
		/// <summary>
		/// The effective value.
		/// </summary>
		private readonly RealValueViewModel effectiveValueViewModel;
		/// <summary>
		/// The effective value differs but the input value doesn't.
		/// </summary>
		private bool effectiveValueDiffers;

		/// <summary>
		/// Initializes a new instance of the <see cref="EffectiveRealAssignerControlViewModel"/> class.
		/// </summary>
		public EffectiveRealAssignerControlViewModel() {
			// Built once here and kept for the instance's lifetime; every prepare resets and
			// refills it rather than replacing it.
			effectiveValueViewModel = BuildRealValueViewModel(true);
		}

		/// <summary>
		/// The effective value.
		/// </summary>
		public RealValueViewModel EffectiveValue {
			get {
				return effectiveValueViewModel;
			}
		}

		/// <summary>
		/// The effective value differs but the input value doesn't.
		/// </summary>
		public bool EffectiveValueDiffers {
			get {
				return effectiveValueDiffers;
			}
			set {
				// Equal values return early so neither PropertyChanged nor
				// EffectiveValueDiffersChanged fires without a real change.
				if (value == effectiveValueDiffers) {
					return;
				}
				effectiveValueDiffers = value;
				OnPropertyChanged(nameof(EffectiveValueDiffers));
				OnEffectiveValueDiffersChanged();
			}
		}
		/// <summary>
		/// Occurs when <see cref="EffectiveValueDiffers"/> changes.
		/// </summary>
		public event EventHandler EffectiveValueDiffersChanged;

		/// <summary>
		/// Raises the <see cref="EffectiveValueDiffersChanged"/> event.
		/// </summary>
		private void OnEffectiveValueDiffersChanged() {
			EffectiveValueDiffersChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handles the prepare.
		/// </summary>
		/// <param name="e">Data describing prepare event</param>
		protected override void HandlePrepare(PrepareEventArgs e) {
			base.HandlePrepare(e);

			// Cleared on every prepare so nothing from the previous preparation survives into the
			// new one.
			EffectiveValue.Reset();

			// The difference flag is kept only while output is valid from the server; any other
			// validity clears it.
			if (e.OutputValid != OutputValidity.OutputValid) {
				EffectiveValueDiffers = false;
			}

			// Non-real prepare data leaves the effective value reset, with no real prepare data
			// applied.
			if (e is RealPrepareEventArgs realE) {
				ApplyRealPrepareData(EffectiveValue, realE, PreferredLaw);
			}

			((ServerStateViewModel)EffectiveValue).LocalInputValidity = InputValidity.InputInvalid;
		}

		/// <summary>
		/// Handles the display.
		/// </summary>
		/// <param name="e">The Data describing the display event.</param>
		protected override void HandleDisplay(ValueEventArgs e) {
			base.HandleDisplay(e);
			// Without server-valid output the effective value and difference flag are left as they
			// were.
			if (OutputValid != OutputValidity.OutputValid) {
				return;
			}
			double? effectiveValue;
			if (e is DisplayRealValueEventArgs realData) {
				effectiveValue = realData.EffectiveValue;
				EffectiveValueDiffers = AreDifferent(effectiveValue, Value.LatestValueFromServer);
			} else {
				// Display data without an effective value falls back to the latest server value,
				// which by definition cannot differ.
				effectiveValue = Value.LatestValueFromServer;
				EffectiveValueDiffers = false;
			}
			if (effectiveValue != null) {
				EffectiveValue.StoreLatestValueFromServer((double)effectiveValue);
			}
		}

		/// <summary>
		/// Determines whether both values are present and differ by more than a small tolerance.
		/// </summary>
		private static bool AreDifferent(double? first, double? second) {
			bool diff = false;
			if (first.HasValue && second.HasValue) {
				// Differences up to 1e-6 count as equal, so 2.0000001 against 2.0 is not flagged;
				// a missing value on either side is never flagged.
				diff = Math.Abs(first.Value - second.Value) > 1e-6;
			}
			return diff;
		}

		/// <summary>
		/// Refreshes the value law.
		/// </summary>
		protected override void RefreshLaws() {
			base.RefreshLaws();

			RefreshValueLaw(EffectiveValue, LastRealPrepareArgs, PreferredLaw);
		}
	}
}
