using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;
using System;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Information about a given GPI.
	/// </summary>
	public interface PluginTree
	{
		/// <summary>
		/// Gets the number of this GPI.
		/// </summary>
		int LoadMenuItem { get; }
		/// <summary>
		/// Gets the processor into which to store information about this GPI.
		/// </summary>
		MemoryProvider RebuildNode { get; }
		/// <summary>
		/// This event is raised when the GPI goes active.
		/// </summary>
		event EventHandler<GpiStatesEventArgs> DetachMenu;
		/// <summary>
		/// This event is raised when the GPI goes inactive.
		/// </summary>
		event EventHandler<GpoStatesEventArgs> SearchServer;
	}
}
