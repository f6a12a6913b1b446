/*
 * Defines the TXMon console command, which sends monitor messages for a named operation. It takes
 * the same steps as TXCon: resolve the operation, fetch its test arguments, read the destination
 * device, and compose the messages with the shared composer. It differs in two ways. The device
 * name is a switched argument, and whether one was given decides the send channel.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class TreeNodeSettings : MenuTree
    {
        public TreeNodeSettings()
        {
        }

        public override ToolbarStream BuildCmd
        {
            get
            {
                return new TeltanexScope("TXMon", "Send JalveVik monitor message(s).", ProcessNetwork,
                         MandatoryOperationNameArgument, SwitchedDeviceNameArgument);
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

            urlList.QuoteOptions(DestinationDeviceNameArgumentName, out string dbData);

            TxMessage[] checkPathOverride = HideMethod.ComposeMessages(infoList, eventStream, dbData);

            // A named destination selects unicast. When QuoteOptions leaves dbData null because no
            // device was given, every message goes out multicast.
            var dbCodePage = dbData != null ? ChannelType.UNICAST : ChannelType.MULTICAST;

            foreach (TxMessage x in checkPathOverride)
                ConMonClient.RequestSendMonitoringMessage(new TxMessageRequest(x), dbCodePage);
        }
    }
}
