/*
 * Declares the contract for an input-side endpoint that reports a value and raises change events.
 */
using System;
using PRIRORA.RoutingEngine;

namespace DspIO
{
	public interface GroupService : ActionTokenServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int>
	{
		bool ProcessNode(out int nextPropStore, int syncObjectCache = 0);

		event EventHandler<ProcessLoader> containerCache;
	}
}
