/*
 * Defines the "TXCon" command, which takes an operation name and a destination device, looks up
 * canned test arguments for that operation, composes messages from them and asks the ConMon client
 * to send each one as a control message. An unknown operation, or one without test data, ends the
 * command after a console message and sends nothing.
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
  internal class SendControlMessageCommand : OperationCommand
  {
    public SendControlMessageCommand()
    {
    }

    override public CmdBase BuildCmd =>
        new Cmd("TXCon", "Send PRIRORA vendor control message(s).", Execute,
               MandatoryOperationNameArgument, MandatoryDeviceNameArgument);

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

      // The success flag is ignored, so deviceName is passed on with whatever the lookup leaves in
      // it.
      argumentValues.GetValueForArgument(DestinationDeviceNameArgumentName, out string deviceName);
      TxMessage[] messages = MessageComposer.Instance.ComposeMessages(operation, args, "Diagnostics.SendControlMessageCommand", deviceName);

      foreach (TxMessage m in messages)
      {
        ConMonClient.RequestSendControlMessage(new TxMessageRequest(m), false);
      }
    }
  }
}
