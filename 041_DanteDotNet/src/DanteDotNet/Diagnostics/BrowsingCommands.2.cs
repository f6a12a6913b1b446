/*
 * Collects the Devices, Rediscover, Restart, Sdps and Summary commands under one "Browsing"
 * command level; exported through MEF as an ICommand, it attaches that level to a host's level in
 * AddToLevel.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class BrowsingCommands : ICommand
    {
        private readonly CmdLevel cmdLevel;

        public BrowsingCommands()
        {
            cmdLevel = new CmdLevel( "Browsing", "Browsing commands" ); 
            // Each command object is created only to read its Cmd, whose Execute delegate keeps
            // the object alive.
            cmdLevel.AddCmd( new CommandDevices().Cmd );
            cmdLevel.AddCmd( new CommandRediscover().Cmd );
            cmdLevel.AddCmd( new CommandRestart().Cmd );
            cmdLevel.AddCmd( new CommandSdps().Cmd );
            cmdLevel.AddCmd( new CommandSummary().Cmd );
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd( cmdLevel );
        }
    }
}
