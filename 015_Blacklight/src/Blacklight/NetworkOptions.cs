/*
 * Shared composition part that indexes every imported device-type handler by its HandledDeviceType
 * and looks one up by device type.
 */
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class NetworkOptions
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlers;

        [ImportingConstructor]
        private NetworkOptions([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers) {
            // ToDictionary throws ArgumentException if two handlers report the same device type,
            // which fails construction.
            this.handlers = handlers.ToDictionary((IHandlesBlacklightDeviceType k) => k.HandledDeviceType, (IHandlesBlacklightDeviceType k) => k);
        }

        public IHandlesBlacklightDeviceType ClonePane(BlacklightDeviceType deviceType) {
            IHandlesBlacklightDeviceType handler;
            // An unhandled device type yields null rather than an exception.
            if (!this.handlers.TryGetValue(deviceType, out handler)) {
                return null;
            }
            return handler;
        }
    }
}
