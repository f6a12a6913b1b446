/*
 * Implements the START command, which asks the channel registrar to begin receiving monitoring
 * messages for a required channel type and direction. The request is made and logged at once. The
 * local function ProcessMail, set as the request's Callback, later logs the registrar's response
 * using the same descriptive phrase.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.DanteAPI;
    using SolteRen.ConMon;
    using System.Diagnostics;

    internal class DockingPaneFactory : Command
    {
        public override CmdBase Cmd => new Cmd("START", "Start receiving inbound/outbound monitoring messages", SearchClient, MandatoryChannelTypeArg, MandatoryChannelDirectionArg);

        private void SearchClient(UserArgumentValues outputCollection)
        {
            // If either argument fails to parse, the command ends before any request is made.
            if (!ExtractChannelType(outputCollection, out ChannelType channelType)) return;
            if (!ExtractChannelDirection(outputCollection, out ChannelDirection tmpInboxDir)) return;

            // Built once so that the immediate log and the later response log name the same
            // direction and channel.
            string reasonPhrase = $@"{tmpInboxDir} {channelType} monitoring messages";
            MonitoringMessageRequest monitoringMessageRequest = new MonitoringMessageRequest(channelType, tmpInboxDir, true)
            {
                Callback = ProcessMail
            };

            ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(monitoringMessageRequest);
            Trace.TraceEvent(TraceEventType.Information, 0,
                             $@"Requested to start receiving {reasonPhrase}");

            void ProcessMail(MonitoringMessageRequest messageRequest)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 $@"Response to request to start receiving {reasonPhrase}: {messageRequest.ErrorString}");
            }
        }
    }
}
