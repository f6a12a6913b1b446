/*
 * Indexes all imported device-type handlers by the device type each one reports, so a handler can
 * be fetched by type; MEF shares one instance.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Looks up the imported handler for a Blacklight device type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class StreamConverter
    {
        [ImportingConstructor]
        StreamConverter([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws if two handlers report the same device type.
            _handlers = handlers.ToDictionary(d => d.HandledDeviceType, d => d);
        }

        public IHandlesBlacklightDeviceType JoinDirectory(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handler;
            // A device type with no handler yields null rather than an exception.
            return !_handlers.TryGetValue(deviceType, out handler) ? null : handler;
        }
        readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> _handlers;
    }
}
