using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl {
	/// <summary>
	/// Indicates the redundancy enable state control (and the associated display).
	/// </summary>
	internal static class RedundancyEnabledStateFunctionFactory {

		#region Public Static Entities

		/// <summary>
		/// One shared builder, so every redundancy function name ends in
		/// "PortRedundancyEnabledState".
		/// </summary>
		private static readonly PortFunctionNameBuilder _nameBuilder = new PortFunctionNameBuilder("PortRedundancyEnabledState");

		/// <summary>
		/// Create a redundancy enabled state function.
		/// </summary>
		/// <param name="port">Port Driver.</param>
		/// <param name="index">Where the redundancy function is in relation to it's parent.</param>
		/// <param name="cardNum">Index in relation to the card. Not typically used
		/// by these kinds of assigner functions.</param>
		/// <returns>The main function for even-indexed ports, otherwise the backup function.</returns>
		public static RedundancyEnabledStateFunction Create(MadiPortDriver port, int index, int cardNum) {
			FunctionId id = new FunctionId(_nameBuilder.BuildFunctionName(port), port.Regularity, index, cardNum);

			// NOTE: To achieve CGS-127 functionality, primary ports have
			// to be an even index.
			if (port.IndexOnHost % 2 == 0) {
				return new MainRedundancyEnabledStateFunction(id, port);
			}

			// The backup gets its own FunctionId built from the same name, regularity, index and
			// card number as the main case would.
			return new BackupRedundancyEnabledStateFunction(
				new FunctionId(_nameBuilder.BuildFunctionName(port), port.Regularity, index, cardNum), port);
		}

		/// <summary>
		/// Loads dependencies to all redundancy function associated with the ControllerList
		/// </summary>
		/// <param name="componentCollection">Collection of ports used on a card, where each even-indexed port is
		/// paired with the odd-indexed port next to it.</param>
		public static void LinkBackupFunctions(MadiPortController[] componentCollection) {
			// NOTE: CGS-127 has changed the meaning of the primary port enabled and
			// disabled states, so each backup redundancy enabled function is linked
			// to the main function of the even numbered port before it.
			for (int i = 0; i < componentCollection.Length; i += 2) {
				// Pairs are taken in steps of two, so the array must hold an even count with main
				// functions at even positions; an odd length reads past the end at i + 1.
				var main = componentCollection[i].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
				BackupRedundancyEnabledStateFunction backupPort = componentCollection[i + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
				// If a slot does not hold the expected function type the cast gives null, and this
				// line then throws.
				backupPort.MainFunction = main;
			}
		}
		#endregion
	}
}
