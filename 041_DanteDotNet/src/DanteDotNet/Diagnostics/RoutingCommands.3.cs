/*
 * Groups routing diagnostic commands under a "Routing" command level. The class is exported
 * through MEF as an ICommand, so a host composing ICommand exports can discover it and attach the
 * level to its own parent. The constructor builds every sub-command and registers its Cmd, and
 * AddToLevel only attaches the finished level.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Routing-related diagnostic commands.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommands : ICommand
    {
        /// <summary>
        /// Built once in the constructor and reused by AddToLevel, so each attach of this instance
        /// adds the same level object.
        /// </summary>
        private readonly CmdLevel level;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public RoutingCommands()
        {
            level = new CmdLevel("Routing", "Routing commands");

            // Each command object is created only to read its Cmd property. The order of these
            // calls is the order in which the commands are added to the level.
            level.AddCmd(new PathStream().Cmd);
            level.AddCmd(new BuilderService().Cmd);
            level.AddCmd(new GroupResolver().Cmd);
            level.AddCmd(new ActionResolver().Cmd);
            level.AddCmd(new DeviceSystemResetCommand().Cmd);
            level.AddCmd(new OpenRemoteCommand().Cmd);
            level.AddCmd(new PingCommand().Cmd);
            level.AddCmd(new RenameDeviceCommand().Cmd);
            level.AddCmd(new RequestsCommand().Cmd);
            level.AddCmd(new RxFlowsCommand().Cmd);
            level.AddCmd(new SetDeviceSampleRateCommand().Cmd);
            level.AddCmd(new SetClockingStatusPreferredMasterCommand().Cmd);
            level.AddCmd(new SetClockingStatusSyncExternalCommand().Cmd);
            level.AddCmd(new ReferenceTable().Cmd);
            level.AddCmd(new DialogHelper().Cmd);
            level.AddCmd(new StatsCommand().Cmd);
            level.AddCmd(new SetVerboseFilterCommand().Cmd);
        }

        /// <summary>
        /// Explicit interface implementation, so AddToLevel can be called only through an ICommand
        /// reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(level);
        }
    }
}
