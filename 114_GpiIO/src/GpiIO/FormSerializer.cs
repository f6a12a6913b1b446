using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;
using System;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Information about a given GPIO.
	/// </summary>
	public interface FormSerializer : BitmapTokenPaneSite<TreeNodeConverter, BuilderScope>, // base provider
		PathFactoryPaneSite, MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
	{
		/// <summary>
		/// Gets the state of the GPIO.
		/// </summary>
		GpioCollection States { get; }
		/// <summary>
		/// This event is raised following processing of this PluginTree.
		/// </summary>
		event EventHandler<GpoStatesEventArgs> uriSet;
		/// <summary>
		/// This event is raised when a button is pressed.
		/// </summary>
		event EventHandler<BuilderScope> addressList;
	}
}
