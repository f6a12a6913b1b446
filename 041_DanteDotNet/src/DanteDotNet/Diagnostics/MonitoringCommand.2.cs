/*
 * Implements the START and STOP subcommands that turn the reception of monitoring messages on or
 * off for one channel type and direction. Both commands parse the two mandatory arguments first
 * and stop silently at the first one that fails. Each builds a MonitoringMessageRequest whose flag
 * is true to start and false to stop. It attaches a callback that traces the response's
 * ErrorString and submits the request through Client.MessagingConfiguration. A "Requested" trace
 * follows submission whatever the outcome, and the outcome itself arrives only through the
 * callback.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   class RxStartCommand : Command
   {
      public override CmdBase Cmd
      {
         get
         {
            return new Cmd("START", "Start receiving inbound/outbound monitoring messages", RxStart, MandatoryChannelTypeArg,
                           MandatoryChannelDirectionArg);
         }
      }

      void RxStart(UserArgumentValues args)
      {
         ChannelType channelType;
         // When an extractor returns false, no request is built or sent.
         if (!ExtractChannelType(args, out channelType))
            return;

         ChannelDirection direction;
         if (!ExtractChannelDirection(args, out direction))
            return;

         // Enum values format by name, so this reads like "<direction> Multicast monitoring
         // messages" and is reused in both trace lines.
         string context = direction + " " + channelType + " monitoring messages";

        // The final true selects starting reception; RxStop passes false and is otherwise
        // identical.
        MonitoringMessageRequest rxMonitoringMessageRequest = new MonitoringMessageRequest(channelType, direction, true);
         // The lambda captures context, so the response line names the same direction and channel
         // as the request line.
         rxMonitoringMessageRequest.Callback = response =>
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to start receiving {context}: {response.ErrorString}");
         Client.MessagingConfiguration.RequestReceiveMonitoringMessages(rxMonitoringMessageRequest);
         Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to start receiving {context}");
      }
   }

   class RxStopCommand : Command
   {
      public override CmdBase Cmd
      {
         get
         {
            return new Cmd("STOP", "Stop receiving inbound/outbound monitoring messages", RxStop,
                           MandatoryChannelTypeArg, MandatoryChannelDirectionArg);
         }
      }

      void RxStop(UserArgumentValues args)
      {
         ChannelType channelType;
         if (!ExtractChannelType(args, out channelType))
            return;

         ChannelDirection direction;
         if (!ExtractChannelDirection(args, out direction))
            return;
         string context = direction + " " + channelType + " monitoring messages";
        
         // false asks to stop receiving the given direction and channel type.
         MonitoringMessageRequest rxMonitoringMessageRequest = new MonitoringMessageRequest(channelType, direction, false);
         rxMonitoringMessageRequest.Callback =
            response => Trace.TraceEvent(TraceEventType.Information, 0,
                                         $"Response to request to stop receiving {context}: {response.ErrorString}");
         Client.MessagingConfiguration.RequestReceiveMonitoringMessages(rxMonitoringMessageRequest);

         Trace.TraceEvent(TraceEventType.Information, 0, $"Requested to stop receiving {context}");
      }
   }
}
