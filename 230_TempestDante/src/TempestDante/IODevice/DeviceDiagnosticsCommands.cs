/*
 * Gathers every imported device command into one "IODevice" diagnostics command level and attaches
 * that level to a parent level on request. The shared part is exported both as ICommand and as its
 * own type.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder",
        Justification = "End-to-end construction phases.")]
    [Export]
    internal sealed class DeviceDiagnosticsCommands : InitComponentImporter<IDeviceCommand>, ICommand
    {
        public DeviceDiagnosticsCommands()
        {
        }
        public CmdLevel Level => this.level;

        protected override void HandleImportsSatisfied()
        {
            // Base handling runs first; then each imported component builds one command that is
            // added to the level.
            base.HandleImportsSatisfied();
            foreach (var deviceCommand in this.Components)
            {
                this.level.AddCmd(deviceCommand.BuildCmd());
            }
        }
         #region Fields

        private readonly CmdLevel level =
            new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        #endregion
        #region Explicit Interface Methods

        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            // Adds the whole IODevice level as a single child of the parent level.
            parentLevel.AddCmd(this.level);
        }

        #endregion
    }
}
