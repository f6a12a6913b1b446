/*
 * Builds the LiveDanteExpansion top-level command menu. LdeDeviceCommand is exported as one shared
 * IDeviceCommand. Once composition satisfies its imports, it adds the Cmd of each imported
 * ICommand component to a single CmdLevel, and BuildCmd hands out that same level. LdeCommandBase
 * is a base for commands whose explicit ICommand.Cmd throws NotSupportedException.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides access to top level menus for LDE-specific commands.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class LdeDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
    {
        private readonly CmdLevel commandLevel =
            new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

        public LdeDeviceCommand()
        {
        }

        public CmdBase BuildCmd()
        {
            // Returns the same instance on every call, so all callers share the commands added
            // during import handling.
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // The base handling runs first so that Components is filled before the commands are
            // read.
            foreach (ICommand command in Components)
            {
                commandLevel.AddCmd(command.Cmd);
            }
        }
    }

    internal abstract class LdeCommandBase : ICommand
    {
        protected LdeCommandBase()
        {
        }

        CmdBase ICommand.Cmd
        {
            get { throw new NotSupportedException(); }
        }
    }
}
