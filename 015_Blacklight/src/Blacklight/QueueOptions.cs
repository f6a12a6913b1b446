/*
 * Looks up the handler for a Blacklight device type among all exported
 * IHandlesBlacklightDeviceType parts, indexed once at construction by each handler's
 * HandledDeviceType.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class QueueOptions
	{

		private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> deviceTypeHandlerByDeviceType;

		[ImportingConstructor()]
		private QueueOptions([ImportMany()] IEnumerable<IHandlesBlacklightDeviceType> deviceTypeHandlers) {
			// ToDictionary throws ArgumentException if two handlers report the same device type.
			deviceTypeHandlerByDeviceType = deviceTypeHandlers.ToDictionary(GetHandledDeviceType, Identity);
		}

		public IHandlesBlacklightDeviceType JoinAspect(BlacklightDeviceType deviceType) {
			IHandlesBlacklightDeviceType deviceTypeHandler;
			// An unknown type gives null rather than an exception, so callers must check the
			// result.
			return deviceTypeHandlerByDeviceType.TryGetValue(deviceType, out deviceTypeHandler) ? deviceTypeHandler : null;
		}

		private static BlacklightDeviceType GetHandledDeviceType(IHandlesBlacklightDeviceType deviceTypeHandler) {
			return deviceTypeHandler.HandledDeviceType;
		}

		private static IHandlesBlacklightDeviceType Identity(IHandlesBlacklightDeviceType item) {
			return item;
		}

	}

}
