/*
 * Contract with one uint property and a method mapping a sequence of uint chunks to another
 * sequence.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation {

	internal interface MenuResolver {
		uint SortContextAndExtractControl {
			get;
		}

		IEnumerable<uint> CheckFileAndExtractControl(IEnumerable<uint> chunks);
	}
}
