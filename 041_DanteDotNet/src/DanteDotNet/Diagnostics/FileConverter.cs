/*
 * Gathers the ConMon diagnostic commands into one "Conmon" command level and exports it to MEF as
 * an ICommand. The host then nests that whole level under one of its own levels through
 * AddToLevel.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class FileConverter : ICommand
    {
        private readonly CmdLevel levelBuilder;

        /// <summary>
        /// Each command's Cmd property is read once here, so the level keeps the Cmd objects built
        /// at construction; ten commands are added, in this order.
        /// </summary>
        private FileConverter()
        {
            this.levelBuilder = new CmdLevel("Conmon", "ConMon commands");
            this.levelBuilder.AddCmd(new DirectoryInvoker().Cmd);
            this.levelBuilder.AddCmd(new NetworkService().Cmd);
            this.levelBuilder.AddCmd(new DeviceResolver().Cmd);
            this.levelBuilder.AddCmd(new ActivatorDictionary().Cmd);
            this.levelBuilder.AddCmd(new ImageLoader().Cmd);
            this.levelBuilder.AddCmd(new SymbolOptions().Cmd);
            this.levelBuilder.AddCmd(new PackageAttribute().Cmd);
            this.levelBuilder.AddCmd(new PageEventArgs().Cmd);
            this.levelBuilder.AddCmd(new DeploymentDesigner().Cmd);
            this.levelBuilder.AddCmd(new DiskStream().Cmd);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(this.levelBuilder);
        }
    }
}
