/*
 * Exposes one shared "LiveDanteExpansion" command level as the device command. BuildCmd returns
 * the same level object every time. Its sub-commands are added only when HandleImportsSatisfied
 * runs, which adds the Cmd of every imported ICommand component.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    sealed class LdeDeviceCommand
        : InitComponentImporter<ICommand>, IDeviceCommand
    {
        #region Construction and Destruction

        public LdeDeviceCommand()
        {
        }

        #endregion

        #region Private Fields

        readonly CmdLevel commandLevel = new CmdLevel("LiveDanteExpansion", "Norvale Live Dante Expansion commands.");
        #endregion

        #region Methods

        public CmdBase BuildCmd()
        {
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // An exception from any component's Cmd getter ends the loop, and later components are
            // then not added.
            foreach (ICommand ldeCommand in Components)
                commandLevel.AddCmd(ldeCommand.Cmd);
        }

        #endregion
    }
}
