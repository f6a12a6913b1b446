/*
 * Maps each Blacklight device type to the handler that declares it, so callers can fetch the
 * handler for a given device type. One shared instance is built by composition from every exported
 * handler, and PublishLine returns null for a device type that no handler declares.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BookmarkProvider
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlersByDeviceType;


        [ImportingConstructor]
        private BookmarkProvider([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws ArgumentException if two handlers report the same
            // HandledDeviceType, so composing this part fails in that case.
            this.handlersByDeviceType = handlers.ToDictionary(handler => handler.HandledDeviceType, handler => handler);
        }

        public IHandlesBlacklightDeviceType PublishLine(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handlesBlacklightDeviceType;
            if (!this.handlersByDeviceType.TryGetValue(deviceType, out handlesBlacklightDeviceType))
            {
                return null;
            }
            return handlesBlacklightDeviceType;
        }
    }
}
