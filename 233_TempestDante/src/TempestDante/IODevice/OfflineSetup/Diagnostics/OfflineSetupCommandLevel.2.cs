using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Command interpreter entry point for device setup diagnostics tools.
    /// </summary>
    [Export]
    [Export(typeof(IDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class OfflineSetupCommandLevel : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        /// <summary>
        /// Command level for device setup diagnostics.
        /// </summary>
        private readonly CmdLevel commandLevel = new CmdLevel(@"OfflineSetup", @"Dante I/O Device offline setup diagnostics.");

        /// <summary>
        /// Command level object/configuration.
        /// </summary>
        public CmdLevel CommandLevel => commandLevel;

        /// <summary>
        /// Constructs command set upon imports satisfied callback.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call must run first so that Components is populated before the commands are
            // built.
            base.HandleImportsSatisfied();
            // Each component contributes exactly one command; a duplicate command name would be
            // added twice as given.
            foreach (var cmdBuilder in Components)
                commandLevel.AddCmd(cmdBuilder.BuildCmd());
        }

        /// <summary>
        /// Required for composition so as to provide access to the command level.
        /// </summary>
        /// <returns>Same value as <see cref="CommandLevel"/>.</returns>
        public CmdBase BuildCmd()
        {
            // Returns the same level instance each time, so all callers share the commands added
            // above.
            return commandLevel;
        }
    }
}
