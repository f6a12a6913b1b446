/*
 * Indexes every imported IHandlesBlacklightDeviceType by the device type it reports. It returns
 * the handler for a requested type, or null when no handler is registered for it.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides the IHandlesBlacklightDeviceType instance that handles a given BlacklightDeviceType.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RegistryFactory
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;

        [ImportingConstructor]
        private RegistryFactory([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws if two handlers report the same device type, so each device type
            // may be handled by only one imported part.
            handlersByDeviceType =
                handlers.ToDictionary(
                    handler => handler.HandledDeviceType,
                    handler => handler);

        }

        public IHandlesBlacklightDeviceType ExtractControl(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType arbitrator;
            // An unknown device type yields null rather than an exception, so callers must check
            // the result.
            if (!handlersByDeviceType.TryGetValue(deviceType, out arbitrator))
            {
                return null;
            }

            return arbitrator;
        }
    }
}
