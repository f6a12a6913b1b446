/*
 * Defines a boolean generic function that starts false and receives its assigner, storage and
 * grouping parts in the constructor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib {
	internal class WindowInfo : BoolGenericFunction {
		private static readonly BoolValueEventArgs defaultValue = new BoolValueEventArgs(false);

		private static readonly string[] names =
			{"ASlt", "Auto Accept Slot"};

		public WindowInfo(int assignerId) : base(defaultValue, false) {
			SetFunctions(
					new SwitchGenericAssignerFunction(names[1], AssignerRegularity.NON_CRITICAL, assignerId, 0, names, this),
					new ConsoleStorageGenericStorage(this),
					new NoGenericGrouping(this));
		}

		#region - GenericFunction -

		/// <summary>
		/// Left empty, so value changes trigger no hardware update from this class.
		/// </summary>
		protected override void UpdateHardware() { }

		#endregion
	}
}
