using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.GenericFunctions {
	/// <summary>
	/// A GenericFunction to set the amount of time over which the values in the Function will glide.
	/// </summary>
	/// <remarks>
	/// This is distinct from the Assigner Glide Time knob which determines the transition time when a Function moves
	/// to a new position point.
	/// </remarks>
	public class AutoglideGlideTimeFunction : IntRealGenericFunction {
		private const int DefaultGlideTime = 10;
		private const int MinGlideTime = 1;
		private const int MaxGlideTime = 100;

		public AutoglideGlideTimeFunction(string functionName, AssignerRegularity regularity, int regular, int index,
		                                  string[] legends)
			: base(new RealValueEventArgs(10), 1, 100, double.NaN, double.NaN, false) {
			SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index, DisplayAs.DisplayAsInt,
			                                             legends, this),
			             new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation),
			             new NoGenericGrouping(this));
		}

		/// <summary>
		/// A Function has changed its glide time.
		/// </summary>
		public event EventHandler GlideTimeChanged;

		/// <summary>
		/// Raise the GlideTimeChanged event
		/// </summary>
		private void OnGlideTimeChanged() {
			GlideTimeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// the glide time, in ms
		/// </summary>
		public int GlideTime => CurrentIntValue;

		protected override void UpdateHardware() {
			// Listeners are told after any hardware update, even if the value is unchanged.
			OnGlideTimeChanged();
		}
	}
}
