/*
 * Looks up the handler for a blacklight device type among all composed handlers, keyed by the type
 * each handler reports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class SolutionInvoker
    {
        private readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> handlers;

        [ImportingConstructor]
        private SolutionInvoker([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers) => this.handlers = handlers.ToDictionary(k => k.HandledDeviceType, k => k);

        /// <summary>
        /// Returns null for a type that no handler covers.
        /// </summary>
        public IHandlesBlacklightDeviceType DisconnectNetwork(BlacklightDeviceType deviceType) =>
            this.handlers.TryGetValue(deviceType, out var manager)? manager : null;
    }
}
