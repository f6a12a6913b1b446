using System.Collections.Generic;
using PRIRORA.BulkIO;

namespace BulkIO.GenericControl {
	/// <summary>
	/// A component collection that requires initialization from the DSP core
	/// implements this interface and is exported through MEF.
	/// </summary>
	internal interface IComponentInitComposition {

		/// <summary>
		/// Initialize this component using native port drivers from the DSP core.
		/// </summary>
		/// <param name="ports">Native DSP card ports.</param>
		void InitComponents(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
	}
}
