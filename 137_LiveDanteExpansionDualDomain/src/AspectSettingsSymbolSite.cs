/*
 * Exposes one shared command level for Live Dante Expansion as the device command. Once imports
 * are satisfied, the level is filled with the Cmd of each imported ICommand component.
 * LdeCommandBase implements ICommand.Cmd explicitly with a getter that throws
 * NotSupportedException, so a derived command that does not re-implement ICommand.Cmd throws when
 * it is added to the level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using ICommand = PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class LdeDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel =
            new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

        public LdeDeviceCommand()
        {
        }

        #region IDeviceCommand

        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // BuildCmd returns this same cmdLevel instance before and after the loop, so a caller
            // that already holds it also sees the commands added here.
            foreach (ICommand dualDomainCommand in Components)
                cmdLevel.AddCmd(dualDomainCommand.Cmd);
        }

        #endregion
    }

    internal abstract class LdeCommandBase : ICommand
    {
        protected LdeCommandBase()
        {
        }

        CmdBase ICommand.Cmd
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
