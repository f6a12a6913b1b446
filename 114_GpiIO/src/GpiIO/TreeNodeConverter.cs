using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;
using System;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Information about a given GPI.
	/// </summary>
	public interface TreeNodeConverter : ClientProviderPaneSite<BuilderScope>, // base provider
		ProcessDesignerPaneSite, MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
	{
		/// <summary>
		/// Gets the state of the GPIO.
		/// </summary>
		GpioCollection States { get; }
		/// <summary>
		/// This event is raised following processing of this PluginTree.
		/// </summary>
		event EventHandler<GpiStatesEventArgs> uriSet;
	}
}
