/*
 * Extension methods that turn a recorder IO provider's inputs and outputs into input/output
 * address pairs, either for one index or for every position. They then register each pair with an
 * affinity registry, together with a second pair nested one level deeper under sub-address
 * queryHeader. FreeCondition builds on BuildAssistant, so registration follows the order of the
 * provider's Inputs and Outputs.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode {
	internal static class DatabaseInvokerActivityQueue {

		internal const int queryHeader = 1;

		/// <summary>
		/// Returns null when either the input or the output is missing at that index, so a pair is
		/// produced only when both sides exist.
		/// </summary>
		public static PairedIO FindStore(this IProvidesRecorderIO ioProvider, ushort index) {
			PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
			var input = ioProvider.GetInput(index);
			if (input == null)
				return null;
			var output = ioProvider.GetOutput(index);
			if (output == null)
				return null;
			return new PairedIO {
				Input = input.Address,
				Output = output.Address
			};
		}

		public static IEnumerable<PairedIO> BuildAssistant(this IProvidesRecorderIO ioProvider) {
			PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
			// Zip stops at the shorter sequence, so with 4 inputs and 3 outputs only 3 pairs come
			// out and the extra input is dropped; the result is lazy and re-enumerates the
			// provider each time.
			return ioProvider.Inputs.Zip(ioProvider.Outputs,
				(input, output) => new PairedIO {Input = input.Address, Output = output.Address});
		}


		public static void FreeCondition(this PRIRORA.RehearseMode.IProvidesRecorderIO ioProvider,
		                                  IRegistersAffinities affinitiesRegistry) {
			PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
			PriroraAssert.Assert(affinitiesRegistry != null, "affinitiesRegistry is null.");
			foreach (var item in ioProvider.BuildAssistant()) {
				affinitiesRegistry.Register(item.Input, item.Output);
				// Both addresses of the pair are nested under sub-address 1 with the Static style,
				// so each position ends up registered twice: once at its own level and once one
				// level down.
				affinitiesRegistry.Register(item.Input.CreateNested((ushort) queryHeader, RoutingAssignerArgs.IoStyle.Static),
				                            item.Output.CreateNested((ushort) queryHeader,
				                                                     RoutingAssignerArgs.IoStyle.Static));
			}
		}
	}
}
