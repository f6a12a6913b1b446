namespace PRIRORA.DanteStageBox.Driver
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteStageBox.Driver.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Diagnostic commands for Dante stage boxes
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class StageBoxDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
    {
        /// <summary>
        /// A level containing all the stage box commands.
        /// </summary>
        private readonly CmdLevel stageBoxLevel = new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");

        /// <summary>
        /// Initialises a new instance of the <see cref="StageBoxDeviceCommand" /> class.
        /// </summary>
        public StageBoxDeviceCommand()
        {
            // nothing to do
        }

        /// <inheritdoc />
        public CmdBase BuildCmd()
        {
            return this.stageBoxLevel;
        }

        /// <summary>
        /// OnImportsSatisfied
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call runs first so that Components is populated before the commands are
            // added to the level.
            base.HandleImportsSatisfied();

            foreach (var command in this.Components)
            {
                // Each imported command adds itself under the STAGEbox level.
                command.AddToLevel(this.stageBoxLevel);
            }
        }
    }
}
