/*
 * Shared MEF lookup of device-type handlers. All exported IHandlesBlacklightDeviceType parts are
 * imported once and indexed by HandledDeviceType. FindStore returns the handler for a type, or
 * null when none is registered.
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
    internal sealed class StubProvider
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlers;

        [ImportingConstructor]
        private StubProvider([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws ArgumentException if two handlers report the same device type.
            this.handlers = handlers.ToDictionary(handler => handler.HandledDeviceType, handler => handler);
        }

        public IHandlesBlacklightDeviceType FindStore(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handler;
            if (!this.handlers.TryGetValue(deviceType, out handler))
            {
                return null;
            }
            return handler;
        }
    }
}
