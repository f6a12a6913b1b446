/*
 * Declares the contract for an output-side endpoint that can accept a value and be disposed.
 */
using PRIRORA.RoutingEngine;

namespace DspIO
{
	public interface ActionEventArgs : FormSetServerLayout, PaneSettingsServerLayout<int>, ActionTokenServerLayout
	{
		bool CloseView(int nextPropStore, int syncObjectCache = 0);

		bool DisposeConfig(int nextPropStore = 0);
	}
}
