/*
 * Collects every imported ICommand and hangs each one's Cmd under a single "LiveDanteExpansion"
 * command level, which it exports as a device command. Commands are attached once, when MEF has
 * satisfied the imports.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Loads the Dante Expansion Type Specific Commands.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class LiveDanteExpansionCommands : InitComponentImporter<ICommand>, IDeviceCommand
    {
        #region Fields

        /// <summary>
        /// Created with the instance. Every imported command is added here.
        /// </summary>
        private readonly CmdLevel rootCmds =
            new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the same level instance on every call, not a copy.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return this.rootCmds;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base call runs before Components is read.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // A component that still uses LdeCommand's base getter throws NotSupportedException
            // here and stops the loop.
            foreach (ICommand cmd in this.Components)
            {
                this.rootCmds.AddCmd(cmd.Cmd);
            }
        }

        #endregion
    }
}
