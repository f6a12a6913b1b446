/*
 * Registers a TXCon diagnostics command that takes an operation name and a device name, resolves
 * the first operation whose type name contains the given text, and sends each control message
 * composed from that operation's test arguments through ConMonClient. An unknown operation or
 * missing test data prints a console line and sends nothing.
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
  /// Diagnostics operation that sends PRIRORA vendor control message to device(s).
  /// </summary>
  [Export(typeof(Command))]
  internal class SendControlMessageCommand : OperationCommandBase
  {
    public override CmdBase BuildCmd
    {
      get
      {
        return new Cmd(
          "TXCon",
          "Send PRIRORA vendor control message(s).",
          SendMessages,
          MandatoryOperationNameArgument,
          MandatoryDeviceNameArgument);
      }
    }

    public SendControlMessageCommand()
    {
    }
    
    // Perform actual operation - send the operation's test control message(s).
    private void SendMessages(UserArgumentValues tags)
    {
      var operation = FindOperation(tags);
      if (operation == null)
        return;

      // A null result means no test arguments exist for this operation, so there is nothing to
      // compose.
      var arguments = TestOperationArguments.GetTestArgs(operation);
      if (arguments == null)
      {
        Console.WriteLine("No test data defined for {0}", operation.GetType().Name);
        return;
      }

      string destinationDevice;
      // The success flag is ignored; whatever value comes out is passed on as the destination
      // device.
      tags.GetValueForArgument(DestinationDeviceNameArgumentName, out destinationDevice);
      foreach (TxMessage message in
        MessageComposer.Instance.ComposeMessages(operation, arguments, "Diagnostics.SendControlMessageCommand", destinationDevice))
      {
        // Each composed message gets its own request, always sent with false as the second
        // argument.
        ConMonClient.RequestSendControlMessage(new TxMessageRequest(message), false);
      }
    }
  }
}
