/*
 * Defines the TXCon console command, which sends control messages for a named operation. The
 * handler resolves the operation with CheckMenuItem, fetches its test arguments, reads the
 * destination device, has the shared composer build the messages, and queues each one with
 * ConMonClient as a control-message request.
 */
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class PartitionQueue : MenuTree
    {
        public PartitionQueue()
        {
        }

        public override ToolbarStream BuildCmd
        {
            get
            {
                // Both arguments are mandatory here, unlike TXMon, which takes its device name as
                // a switched argument.
                return new TeltanexScope("TXCon", "Send JalveVik control message(s).", ProcessNetwork,
                         MandatoryOperationNameArgument, MandatoryDeviceNameArgument);
            }
        }

        private void ProcessNetwork(IconDesigner urlList)
        {
            Operation infoList = CheckMenuItem(urlList);
            if (infoList == null)
                return;

            Arguments eventStream = TestOperationArguments.GetTestArgs(infoList);
            if (eventStream == null)
            {
                Console.WriteLine("No test data defined for {0}", infoList.GetType().Name);
                return;
            }

            // The bool result is discarded, so dbData goes to the composer whether or not the
            // option was found.
            urlList.QuoteOptions(DestinationDeviceNameArgumentName, out string dbData);

            TxMessage[] checkPathOverride = HideMethod.ComposeMessages(infoList, eventStream, dbData);
            foreach (TxMessage x in checkPathOverride)
                ConMonClient.RequestSendControlMessage(new TxMessageRequest(x));
        }
    }
}
