/*
 * Groups the ConMon diagnostic commands into two sub-levels: SEND, which holds the broadcast,
 * control, identify and status senders, and RXMONitoring, which holds the start and stop commands.
 * Each CmdLevel is built once in its constructor. Cmd then returns that same instance every time
 * it is read.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   class SendCommandCollection : Command
   {
      private readonly CmdLevel _commands;

      internal SendCommandCollection()
      {
         // Child commands are added by taking each command's Cmd; the bound handler delegate keeps
         // its command object alive.
         _commands = new CmdLevel("SEND", "Commands that send ConMon messages.");
         _commands.AddCmd(new BroadcastCommand().Cmd);
         _commands.AddCmd(new ControlCommand().Cmd);
         _commands.AddCmd(new IdentifyCommand().Cmd);
         _commands.AddCmd(new StatusCommand().Cmd);
      }

      public override CmdBase Cmd
      {
         get { return _commands; }
      }
   }

   class RxMonitoringCommandCollection : Command
   {
      private readonly CmdLevel _commands;

      internal RxMonitoringCommandCollection()
      {
         // Only START and STOP are registered, so these are the sole subcommands under
         // RXMONitoring.
         _commands = new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
         _commands.AddCmd(new RxStartCommand().Cmd);
         _commands.AddCmd(new RxStopCommand().Cmd);
      }

      public override CmdBase Cmd
      {
         get { return _commands; }
      }
   }
}
