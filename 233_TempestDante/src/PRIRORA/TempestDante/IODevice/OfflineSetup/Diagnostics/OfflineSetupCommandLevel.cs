namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    using System.ComponentModel.Composition;

    using UtilsLib.Composition;

    using TempestDante.IODevice.Diagnostics;

    /// <summary>
    /// The offline setup parent node.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class OfflineSetupCommandLevel
        : InitComponentImporter<IOfflineSetupCommand>,
        IDeviceCommand
    {
        /// <summary>
        /// Subcommands are added to this single shared level once imports are satisfied, so it is
        /// empty until composition completes.
        /// </summary>
        private readonly CmdLevel _level = new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

        public OfflineSetupCommandLevel() { }

        /// <summary>
        /// Provides access to the command level to use for the Dante I/O device online diagnostics tool.
        /// </summary>
        public CmdLevel Level => _level;

        /// <summary>
        /// Handles all the imports when they are satisfied.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call runs first so that Components is populated before it is enumerated.
            base.HandleImportsSatisfied();

            // Each imported command contributes its command once; the order follows the import
            // order, not the name.
            foreach (var comp in Components)
                _level.AddCmd(comp.BuildCmd());
        }

        /// <summary>
        /// Builds the command for this feature.
        /// </summary>
        /// <returns>The command level.</returns>
        public CmdBase BuildCmd() => _level;
    }
}
