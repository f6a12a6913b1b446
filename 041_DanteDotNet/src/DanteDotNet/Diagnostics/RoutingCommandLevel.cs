/*
 * Groups the routing diagnostic commands under a single "Routing" command level and exposes that
 * level as an ICommand export. The constructor builds the level and adds each command's Cmd once.
 * AddToLevel later nests this prebuilt level inside the caller's level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The Export attribute lets a MEF composition container discover this class as an ICommand
    /// without any direct reference to it.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommandLevel : ICommand
    {
        private readonly CmdLevel _cmd;


        public RoutingCommandLevel()
        {
            _cmd = new CmdLevel("Routing", "Routing commands");

            _cmd.AddCmd(new ActivityResolver().Cmd);
            _cmd.AddCmd(new TemplateResolver().Cmd);
            _cmd.AddCmd(new ReferenceScopeOutlineAttribute().Cmd);
            _cmd.AddCmd(new NodeToken().Cmd);
            _cmd.AddCmd(new AspectCollection().Cmd);
            _cmd.AddCmd(new DisplayStatsCommand().Cmd);
            _cmd.AddCmd(new OpenRemoteCommand().Cmd);
            _cmd.AddCmd(new PingCommand().Cmd);
            _cmd.AddCmd(new RenameDeviceCommand().Cmd);
            _cmd.AddCmd(new RequestsCommand().Cmd);
            _cmd.AddCmd(new ResetStatsCommand().Cmd);
            _cmd.AddCmd(new RxFlowsCommand().Cmd);
            _cmd.AddCmd(new SetDeviceSampleRateCommand().Cmd);
            _cmd.AddCmd(new SetClockingStatusPreferredMasterCommand().Cmd);
            _cmd.AddCmd(new SetClockingStatusSyncExternalCommand().Cmd);
            _cmd.AddCmd(new SubscribeCommand().Cmd);
            _cmd.AddCmd(new RangeSubscribeCommand().Cmd);
            _cmd.AddCmd(new SetRequestLimitCommand().Cmd);
            _cmd.AddCmd(new SetVerboseFilterCommand().Cmd);
        }


        /// <summary>
        /// Explicit interface implementation, so AddToLevel can be called only through an ICommand
        /// reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(_cmd);
        }
    }
}
