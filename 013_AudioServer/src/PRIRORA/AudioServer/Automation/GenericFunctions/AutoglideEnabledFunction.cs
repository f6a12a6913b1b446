using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.GenericFunctions {
	/// <summary>
	/// A GenericFunction for switching whether the specified Function should be
	/// part of autoglide or not.
	/// </summary>
	public class AutoglideEnabledFunction : BoolGenericFunction {
		/// <summary>
		/// Default value of the autoglide switch
		/// </summary>
		private const bool DefaultAutoglideEnabled = false;

		public AutoglideEnabledFunction(string functionName, AssignerRegularity regularity, int regular, int index, string[] legends)
			: base(BoolValueEventArgs.GetBoolValueEventArgs(false), false) {
			SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, legends, this),
			             new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation),
			             new NoGenericGrouping(this));
		}

		private EventHandler autoglideEnabledChanged;

		/// <summary>
		/// Event generated whenever AutoglideEnabled changes value (bool: true = on)
		/// </summary>
		public event EventHandler AutoglideEnabledChanged {
			// Uses a lock-free add. If another thread changes the handler between the read and the
			// exchange, CompareExchange returns a different value and the combine is retried.
			add {
				var combined = autoglideEnabledChanged;
				EventHandler prev;
				do {
					prev = combined;
					var newer = (EventHandler) Delegate.Combine(prev, value);
					combined = System.Threading.Interlocked.CompareExchange(ref autoglideEnabledChanged, newer, prev);
				}while(combined != prev);
			}

			// Same retry loop as add, with Delegate.Remove.
			remove {
				var combined = autoglideEnabledChanged;
				EventHandler prev;
				do {
					prev = combined;
					var newer = (EventHandler) Delegate.Remove(prev, value);
					combined = System.Threading.Interlocked.CompareExchange(ref autoglideEnabledChanged, newer, prev);
				} while(combined != prev);
			}
		}

		/// <summary>
		/// Raise the AutoglideEnabledChanged event
		/// </summary>
		private void OnAutoglideEnabledChanged() {
			// Reads the field once, so a concurrent remove cannot leave a null delegate between
			// the check and the call.
			autoglideEnabledChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns true if autoglide is currently enabled
		/// </summary>
		public bool AutoglideEnabled => CurrentBoolValue.BoolValue;

		protected override void UpdateHardware() {
			// Fires on every hardware update, whether or not the value actually changed.
			OnAutoglideEnabledChanged();
		}
	}
}
