/*
 * Registers a DSPIO command level with the interpreter and fills it with every composed ICommand.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using PRIRORA.DspIO.Diagnostics;

namespace DspIO
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class WindowCollection : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private static readonly CmdLevel commandLevel = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");

        /// <summary>
        /// Runs once for the type, so the level is added to the interpreter singleton a single
        /// time.
        /// </summary>
        static WindowCollection()
        {
            Singleton<Interp>.Instance.AddCmd(commandLevel);
        }

        public WindowCollection()
        {
        }

        /// <summary>
        /// The base handling runs before the loop reads Components. Each command's Cmd property is
        /// read once here and added to the level.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (ICommand command in base.Components)
            {
                commandLevel.AddCmd(command.Cmd);
            }
        }
    }
}
