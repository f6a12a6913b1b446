/*
 * Makes the inherited audio-channel-to-terminal-slot assignment available to the expansion device
 * as a MEF part, adding no logic of its own and passing the device checker, routable registrar and
 * Dante slot registry to the base.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice.Routing;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// With shared creation, both exports resolve to one instance per container.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared), Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class ExpansionAudioSlotAssigner : AudioChannelToTerminalSlotAssigner, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private ExpansionAudioSlotAssigner(LiveDanteExpansionDeviceChecker deviceChecker, IRegistersRoutablesAgainstChannelDrivers routableRegistrar, DanteAudioSlotAssignmentRegistry slotAssignmentRegistry) 
            : base(deviceChecker, routableRegistrar, slotAssignmentRegistry)
        {
        }
    }
}
