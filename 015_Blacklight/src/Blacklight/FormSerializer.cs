/*
 * Builds a lookup from blacklight device type to handler once, from every imported handler, and
 * answers each query from it; a device type that no handler claims yields null rather than an
 * exception.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Looks up the handler supporting a given blacklight device type (see: BlacklightDeviceType).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormSerializer
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;

        [ImportingConstructor]
        private FormSerializer([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> modeHandlers)
        {
            // ToDictionary throws on a repeated key, so two handlers reporting the same
            // HandledDeviceType make construction of this shared part fail.
            this.handlersByDeviceType = modeHandlers.ToDictionary(h => h.HandledDeviceType, h => h);
        }

        public IHandlesBlacklightDeviceType PublishAssistant(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handler;
            return !this.handlersByDeviceType.TryGetValue(deviceType, out handler) ? null : handler;
        }
    }
}
