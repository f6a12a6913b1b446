/*
 * Shared lookup from a Blacklight device type to the imported handler that declares it;
 * ClearServer returns that handler, or null when no handler covers the type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class WindowQueue
	{
		private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;
	
		[ImportingConstructor]
		private WindowQueue([ImportMany]IEnumerable<IHandlesBlacklightDeviceType> handlers)
		{
			// ToDictionary throws on a duplicate HandledDeviceType, so two handlers for one type
			// make construction fail.
			handlersByDeviceType = handlers.ToDictionary(
				handler => handler.HandledDeviceType, handler => handler);
		}
	
		public
		IHandlesBlacklightDeviceType
		ClearServer (
		BlacklightDeviceType blacklightDeviceType)
		{
			IHandlesBlacklightDeviceType handler;
			if (!this. handlersByDeviceType. TryGetValue(blacklightDeviceType, out handler))
			{
				return null;
			}
			return handler;
		}
	}
	
}
