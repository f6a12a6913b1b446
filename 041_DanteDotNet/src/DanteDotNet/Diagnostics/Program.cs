/*
 * Registers the browsing diagnostics as a MEF-exported ICommand. The constructor builds a
 * "Browsing" sub-level holding the Devices, Rediscover, Restart, Sdps and Summary commands.
 * AddToLevel then nests that one sub-level under whatever level the caller passes in.
 */
#region Using Directives
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    sealed class BrowsingCommands : ICommand
    {
        readonly CmdLevel browsingLevel;
        public BrowsingCommands()
        {
            // Each command's Cmd getter is read once here, so its definition is fixed when this
            // object is constructed.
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
