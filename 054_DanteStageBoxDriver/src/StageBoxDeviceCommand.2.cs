namespace PRIRORA.DanteStageBox.Driver
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteStageBox.Driver.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Provides the PRIRORA Network IO Stage Box command plugin.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class StageBoxDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
    {
        /// <summary>
        /// Root command name.
        /// </summary>
        private readonly CmdLevel rootLevel = new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");

        /// <summary>
        /// Builds the root command.
        /// </summary>
        public CmdBase BuildCmd()
        {
            // Commands are added to this same level when imports are satisfied, so the returned
            // level includes them only after that has happened.
            return this.rootLevel;
        }

        /// <summary>
        /// Configure per component.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base runs first because it supplies the imported components that the loop below
            // uses.
            base.HandleImportsSatisfied();

            foreach (var component in this.Components)
            {
                // Every exported command is attached under this one root level, in the order the
                // components are listed.
                component.AddToLevel(this.rootLevel);
            }
        }
    }
}
