/*
 * Makes one shared instance of the AudioChannelToTerminalSlotAssigner base available through MEF.
 * It is exported both as its own type and as ILiveDanteExpansionInitComponent, so imports of
 * either contract get the same object.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class ActionFactoryRegistryTree : AudioChannelToTerminalSlotAssigner, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// MEF calls this private constructor and supplies the three dependencies. The class adds
        /// no logic, so all behaviour comes from the base.
        /// </summary>
        [ImportingConstructor]
        private ActionFactoryRegistryTree(
            LiveDanteExpansionDeviceChecker deviceChecker,
            SourceDestAutoBuilder sourceDestAutoBuilder,
            DanteAudioSlotAssignmentRegistry slotAssignmentRegistry)
            : base(deviceChecker, sourceDestAutoBuilder, slotAssignmentRegistry)
        {
        }
    }
}
