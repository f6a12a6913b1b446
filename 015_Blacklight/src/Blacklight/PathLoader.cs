/*
 * Shared MEF export that indexes each imported handler by its HandledDeviceType and returns the
 * handler for a requested type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathLoader
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> _handlers;

        [ImportingConstructor]
        private PathLoader([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws ArgumentException if two handlers report the same device type,
            // so each type may have only one handler.
            _handlers = handlers.ToDictionary<IHandlesBlacklightDeviceType, BlacklightDeviceType, IHandlesBlacklightDeviceType>(handler => handler.HandledDeviceType, handler => handler);
        }

        public IHandlesBlacklightDeviceType ReplaceBuilder(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType result;
            // An unregistered type yields null rather than throwing, so callers must check the
            // result.
            if (!_handlers.TryGetValue(deviceType, out result))
            {
                return null;
            }

            return result;
        }
    }
}
