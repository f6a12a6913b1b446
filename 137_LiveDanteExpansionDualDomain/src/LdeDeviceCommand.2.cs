namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Dante expansion LPDE device command.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
    {
        /// <summary>
        /// Root command level; every imported diagnostic command is added under it.
        /// </summary>
        private readonly CmdLevel cmdLevel = new("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

        /// <summary>
        /// Initializes a new instance of the <see cref="LdeDeviceCommand"/> class.
        /// </summary>
        public LdeDeviceCommand()
        {
            // Nothing to do.
        }

        /// <inheritdoc/>
        public CmdBase BuildCmd() => this.cmdLevel;

        /// <inheritdoc/>
        protected override void HandleImportsSatisfied()
        {
            // Base first, so Components is filled before it is walked.
            base.HandleImportsSatisfied();

            foreach (ICommand command in this.Components)
            {
                // Adding in import order fixes the order the commands are listed in.
                this.cmdLevel.AddCmd(command.Cmd);
            }
        }
    }
}
