using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Exports the <see cref="Diagnostics.ICommand"/>s in this assembly when the
    /// <see cref="IServerBootstrapComponent"/> interface is imported.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DspIOCommandExporter : InitComponentImporter<Diagnostics.ICommand>, IServerBootstrapComponent
    {
        #region Constants

        /// <summary>
        /// Help text for umbrella command grouping everything in this assembly.
        /// </summary>
        private const string HelpText = "Commands relating to types in the DspIO namespace.";

        /// <summary>
        /// Level of our umbrella command.
        /// </summary>
        private static readonly CmdLevel umbrellaCommand = new CmdLevel("DSPIO", HelpText);

        #endregion

        #region Constructor

        /// <summary>
        /// Registers the DSPIO umbrella once per process, before any instance adds subcommands to
        /// it in HandleImportsSatisfied.
        /// </summary>
        static DspIOCommandExporter()
        {
            Singleton<Interp>.Instance.AddCmd(umbrellaCommand);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Exports <see cref="Diagnostics.ICommand"/>s in this assembly.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call comes first so that Components is filled before it is iterated.
            base.HandleImportsSatisfied();

            // Each imported command becomes a subcommand of DSPIO rather than a top-level command.
            foreach (var command in Components)
                umbrellaCommand.AddCmd(command.Cmd);
        }

        #endregion
    }
}
