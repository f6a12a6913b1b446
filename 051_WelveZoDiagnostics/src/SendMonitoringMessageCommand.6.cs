/*
 * Defines the "TXMon" command, which follows the same lookup and compose steps as TXCon but sends
 * monitoring messages and takes the device name as an optional switch. The named operation's test
 * arguments become one or more messages, and all of them go out over a single channel type chosen
 * from whether a device was given.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
  [Export(typeof(Command))]
  internal class SendMonitoringMessageCommand : OperationCommand
  {
    public SendMonitoringMessageCommand()
    {
    }

    override public CmdBase BuildCmd =>
        new Cmd("TXMon", "Send PRIRORA vendor monitor message(s).", Execute,
                MandatoryOperationNameArgument, SwitchedDeviceNameArgument);

    void Execute(UserArgumentValues argumentValues)
    {
      Operation operation = GetOperation(argumentValues);
      if (operation == null)
      {
        return;
      }

      Arguments args = TestOperationArguments.GetTestArgs(operation);
      if (args == null)
      {
        Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
        return;
      }

      argumentValues.GetValueForArgument(DestinationDeviceNameArgumentName, out string deviceName);
      TxMessage[] messages = MessageComposer.Instance.ComposeMessages(operation, args, "Diagnostics.SendMonitoringMessageCommand", deviceName);
      // A device name means unicast to that device; with no name the same messages are broadcast
      // instead.
      ChannelType channelType = deviceName != null? ChannelType.Unicast : ChannelType.Broadcast;

      foreach (TxMessage m in messages)
      {
        ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(m), channelType, false);
      }
    }
  }
}
