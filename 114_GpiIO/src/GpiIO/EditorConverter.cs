using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// A GPI signal destination.
	/// </summary>
	public interface EditorConverter : DeviceResolverAspectToken<TreeNodeSerializer, ComponentTree>,
		ActionContextAspectToken, StreamSerializerAspectToken, MenuContextAspectToken<int>,
		BitmapAttributeAspectToken
	{
		/// <summary>
		/// Gets the GPO states.
		/// </summary>
		GpioCollection States { get; }

		/// <summary>
		/// Reports changes to the destination's GPO states.
		/// </summary>
		event EventHandler<GpoStatesEventArgs> valuesList;

		/// <summary>
		/// Carries the changed data, in the same way as the source's generatorID event.
		/// </summary>
		event EventHandler<ComponentTree> optionsID;
	}
}
