/*
 * Builds one "Browsing" command level that holds the device, rediscovery, restart, SDP and summary
 * commands. AddToLevel then attaches that whole level under whatever parent level the host passes
 * in.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
    /// <summary>
    /// The MEF export attribute lets a composition container find this class as an ICommand.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(ICommand))]
    internal sealed class BrowsingCommand : ICommand
    {
        private readonly CmdLevel browsingCommandLevel;

        public BrowsingCommand()
        {
            browsingCommandLevel = new CmdLevel("Browsing", "Browsing commands");
            browsingCommandLevel.AddCmd(new DevicesCommand().Cmd);
            browsingCommandLevel.AddCmd(new RediscoverCommand().Cmd);
            browsingCommandLevel.AddCmd(new RestartCommand().Cmd);
            browsingCommandLevel.AddCmd(new SdpsCommand().Cmd);
            browsingCommandLevel.AddCmd(new SummaryCommand().Cmd);
        }
        
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(browsingCommandLevel);
        }
    }

}
