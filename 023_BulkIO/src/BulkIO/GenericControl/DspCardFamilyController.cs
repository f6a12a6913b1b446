using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;

namespace BulkIO.GenericControl {
	/// <summary>
	/// An abstract base class for DSP card IControlContexts
	/// </summary>
	internal abstract class DspCardFamilyController : BulkIOFamilyController {

		#region Constructors

		/// <summary>
		/// Passes null for both base arguments, so a DSP card controller starts with nothing
		/// supplied to the base family controller.
		/// </summary>
		protected DspCardFamilyController()
			: base(null, null) {
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Number of MADI ports available in each redundant and native port range.
		/// </summary>
		public override int NumMadiPortsPerRange {
			get {
				return 0;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// DSP cards have no MADI port ranges, so asking for range drivers or controllers always
		/// throws.
		/// </summary>
		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers() {
			throw new NotSupportedException();
		}

		protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers) {
			throw new NotSupportedException();
		}

		#endregion
	}
}
