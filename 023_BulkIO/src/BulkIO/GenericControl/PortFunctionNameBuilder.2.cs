using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl {

	/// <summary>
	/// Builds function names for MADI ports from a tag.
	/// </summary>
	internal class PortFunctionNameBuilder {
		#region Private Constants

		/// <summary>
		/// Tag for similar functions.
		/// </summary>
		private readonly string _tag;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor to create the name builder with the given tag.
		/// </summary>
		/// <param name="tag">Control type.</param>
		public PortFunctionNameBuilder(string tag) {
			this._tag = tag;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Builds the Function ID string.
		/// </summary>
		/// <param name="port">Port to build the name from.</param>
		/// <returns>The port's function name prefix, then "Secondary" for secondary ports, then the tag.</returns>
		public string BuildFunctionName(MadiPortDriver port) {
			// Secondary ports get "Secondary" between prefix and tag, e.g. prefix "Madi1" with tag
			// "X" gives "Madi1SecondaryX".
			string baseIdentifier = port.BuildFunctionNamePrefix();

			if (port is PrimaryMadiPortDriver) {
				return baseIdentifier + _tag;
			}

			if (port is SecondaryMadiPortDriver) {
				return baseIdentifier + "Secondary" + _tag;
			}

			// Any driver that is neither primary nor secondary is rejected rather than given an
			// ambiguous name.
			throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
		}
		#endregion
	}
}
