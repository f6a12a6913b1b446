/*
 * Shared MEF part that indexes every imported handler by the device type it reports and looks up
 * handlers by device type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuItemLoader
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;

        [ImportingConstructor]
        private MenuItemLoader([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws if two handlers report the same device type, so composition
            // fails on duplicates.
            this.handlersByDeviceType = handlers.ToDictionary(handler => handler.HandledDeviceType, handler => handler);
        }

        public IHandlesBlacklightDeviceType ReplacePage(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handler;
            // A device type with no registered handler returns null rather than throwing.
            if (!this.handlersByDeviceType.TryGetValue(deviceType, out handler))
            {
                return null;
            }
            return handler;
        }
    }
}
