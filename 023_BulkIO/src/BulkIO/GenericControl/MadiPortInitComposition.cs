using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl {
	/// <summary>
	/// Common import/export attribute for port-inclusive component initialization.
	/// </summary>
	[Export(typeof(IComponentInitComposition))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class MadiPortInitComposition : InitComponentImporter<IControlsMadiPorts>, IComponentInitComposition {

		#region IComponentInitComposition Interface

		/// <summary>
		/// Initialize components based on the input ports from the DSP core.
		/// </summary>
		/// <param name="ports">Primary MADI port drivers from the DSP core.</param>
		void IComponentInitComposition.InitComponents(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports) {
			// Components are called once per primary port, in the order of ports first, then
			// components.
			foreach (MainDspCorePrimaryMadiPortDriver priPort in ports) {
				foreach (IControlsMadiPorts component in base.Components) {
					component.ProcessPort(priPort);
				}
			}
		}
		#endregion
	}
}
