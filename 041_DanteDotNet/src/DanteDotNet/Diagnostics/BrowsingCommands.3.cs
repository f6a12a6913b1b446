namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;

    /// <summary>
    /// This class inserts a "Browsing" subtree into the top-level command tree
    /// and adds all the browsing-related commands to the subtree.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class BrowsingCommands : ICommand
    {
        private readonly CmdLevel browsingLevel;

        public BrowsingCommands()
        {
            // The subtree is built once per instance; AddToLevel only attaches it, so calling
            // AddToLevel twice adds the same level object twice.
            browsingLevel = new CmdLevel("Browsing", "Browsing commands");

            browsingLevel.AddCmd(new DevicesCommand().Cmd);
            browsingLevel.AddCmd(new RediscoverCommand().Cmd);
            browsingLevel.AddCmd(new RestartCommand().Cmd);
            browsingLevel.AddCmd(new SdpsCommand().Cmd);
            browsingLevel.AddCmd(new SummaryCommand().Cmd);
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(browsingLevel);
        }
    }
}
