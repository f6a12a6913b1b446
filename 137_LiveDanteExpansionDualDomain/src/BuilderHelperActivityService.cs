/*
 * Collects every imported ICommand component under one shared command level named
 * LiveDanteExpansion and hands that level out through BuildCmd. The level is created empty with
 * the object and is filled only when HandleImportsSatisfied runs, so BuildCmd returns an empty
 * level until then.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;

    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

    using PRIRORA.TempestDante.IODevice.Diagnostics;

    using PRIRORA.UtilsLib.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class BuilderHelperActivityService : InitComponentImporter<ICommand>, IDeviceCommand
    {
        private readonly CmdLevel rootCommand = new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");
        public BuilderHelperActivityService()
        {
        }

        public CmdBase BuildCmd()
        {
            return this.rootCommand;
        }

        protected override void HandleImportsSatisfied()
        {
            // Base handling runs before the loop reads Components.
            base.HandleImportsSatisfied();

            foreach (ICommand command in this.Components)
            {
                this.rootCommand.AddCmd(command.Cmd);
            }
        }
    }
}
