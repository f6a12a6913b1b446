/*
 * Builds one shared command level named after the LiveDanteExpansion namespace and adds to it the
 * Cmd of every ICommand component the base importer supplies. Commands are added only in
 * HandleImportsSatisfied, so the level is empty until imports have been satisfied.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class LiveDanteExpansionDeviceCommand :
        InitComponentImporter<ICommand>,
        IDeviceCommand
    {
        private readonly CmdLevel commandLevel =
            new CmdLevel(nameof(LiveDanteExpansion),
                "PRIRORA Live Dante Expansion commands.");

        public LiveDanteExpansionDeviceCommand()
        {
        }

        public CmdBase BuildCmd()
        {
            // The same instance is returned on every call, so callers see any commands added to it
            // later.
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (ICommand command in Components)
            {
                commandLevel.AddCmd(command.Cmd);
            }
        }
    }
}
