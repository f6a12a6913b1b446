/*
 * Builds the shared "IODevice" diagnostics level. Once MEF has satisfied its imports, the level is
 * filled with the command built by each imported IDeviceCommand. ICommand.AddToLevel attaches the
 * level under a parent. Because the part is shared, per-device levels added through
 * NavigateTreeNodeAndDisconnectNetwork land in this same level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.TempestDante.IODevice

{

    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class TeltanexDesignerConditionInfo : InitComponentImporter<IDeviceCommand>, ICommand
    {

        readonly CmdLevel level = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        public CmdLevel NavigateTreeNodeAndDisconnectNetwork { get { return level; } }



        protected override void HandleImportsSatisfied()
        {

            // The base handler runs before Components is read.
            base.HandleImportsSatisfied();

            foreach (var command in Components)
                level.AddCmd(command.BuildCmd());

        }

        void ICommand.AddToLevel(CmdLevel parentLevel)
        {

            parentLevel.AddCmd(level);

        }


    }

}
