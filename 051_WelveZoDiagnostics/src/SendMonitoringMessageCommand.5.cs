/*
 * Registers a TXMon diagnostics command that resolves an operation by partial type name, composes
 * its test messages for an optional destination device, and sends each one as a monitoring
 * message. The channel depends on whether a device was given, so one command serves both a single
 * device and a multicast group. Missing test data prints a console line and sends nothing.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Messaging;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
  /// <summary>
  /// Diagnostics operation that sends PRIRORA vendor monitoring message to device(s).
  /// </summary>
  [Export(typeof(Command))]
  internal class SendMonitoringMessageCommand : OperationCommandBase
  {
    public override CmdBase BuildCmd
    {
      get
      {
        return new Cmd(
          "TXMon",
          "Send PRIRORA vendor monitor message(s).",
          SendMessages,
          MandatoryOperationNameArgument,
          SwitchedDeviceNameArgument);
      }
    }

    public SendMonitoringMessageCommand()
    {
    }
    
    // Perform actual operation - send the operation's test monitoring message(s).
    private void SendMessages(UserArgumentValues tags)
    {
      var operation = FindOperation(tags);
      if (operation == null)
        return;

      var arguments = TestOperationArguments.GetTestArgs(operation);
      if (arguments == null)
      {
        Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
        return;
      }

      string destinationDevice;
      tags.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDevice);
      // Messages are composed once, before the channel is chosen, and are labelled with this
      // command as their source.
      var messages = MessageComposer.Instance.ComposeMessages(
        operation, arguments, "Diagnostics.SendMonitoringMessageCommand", destinationDevice);
      // Example: a named device such as "amp1" gives UnicastControl for every message; a null
      // device sends them all on MulticastMonitor.
      var channelType = destinationDevice != null ? ChannelType.UnicastControl : ChannelType.MulticastMonitor;
      foreach (TxMessage message in messages)
      {
        ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(message), channelType, false);
      }
    }
  }
}
