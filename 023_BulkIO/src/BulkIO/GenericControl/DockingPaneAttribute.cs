/*
 * Exported as a shared TextFileQueue part, it passes each given port driver, in order, to every
 * imported IControlsMadiPorts component through ProcessPort. It makes one call per port and
 * component, with no per-index loop.
 */
namespace BulkIO.GenericControl
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.UtilsLib.Composition;

	[Export(typeof(TextFileQueue))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class DockingPaneAttribute : InitComponentImporter<IControlsMadiPorts>, TextFileQueue
	{
		public DockingPaneAttribute()
		{
		}

		void BulkIO.GenericControl.TextFileQueue.SplitMemoryAndDisconnectNetwork(IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers)
		{
			foreach (var source in portDrivers)
			{
				foreach (IControlsMadiPorts component in this.Components)
				{
					component.ProcessPort(source);
				}
			}
		}
	}
}
