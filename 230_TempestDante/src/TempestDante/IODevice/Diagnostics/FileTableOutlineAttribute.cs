/*
 * Collects the commands built by the imported IDeviceCommand components into one "IODevice"
 * command level. It then adds that level as a child of whatever parent level it is handed. A
 * single shared instance is exported both as ICommand and as its own type.
 */
namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class FileTableOutlineAttribute :
        InitComponentImporter<IDeviceCommand>,
        ICommand
    {
        private readonly CmdLevel commandLevel =
            new CmdLevel(
                "IODevice", "Dante I/O Device diagnostics.");

        public CmdLevel TestFunctionAndReplacePage
        {
            get { return commandLevel; }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // Called after the base has filled Components; one command is added to the level per
            // component.
            foreach (var cmdFactory in Components)
            {
                commandLevel.AddCmd(cmdFactory.BuildCmd());
            }
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }
    }
}
