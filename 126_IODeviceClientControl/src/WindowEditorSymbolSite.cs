/*
 * Abstract classifications handler that returns true for every classification at any index.
 */
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;

namespace IODevice.ClientControl
{
	internal abstract class WindowEditorSymbolSite : ClassificationsHandler
	{
		public override bool HandleClassificationAtIndex(Classification classification, int index)
		{
			// Neither the classification nor the index is read.
			return true;
		}
	}
}
