/*
 * Gathers every imported diagnostics ICommand component into one CmdLevel, which BuildCmd returns.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class LdeDeviceCommand : InitComponentImporter<PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand>, IDeviceCommand
    {
        public LdeDeviceCommand()
        {
        }

        public CmdBase BuildCmd()
        {
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var component in Components)
            {
                // Each component's Cmd is read here, so an exception from any Cmd getter surfaces
                // while imports are being handled.
                commandLevel.AddCmd(component.Cmd);
            }
        }

        /// <summary>
        /// Created with the instance, so BuildCmd returns the same level object on every call.
        /// </summary>
        private readonly CmdLevel commandLevel = new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");
    }
}
