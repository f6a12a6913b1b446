/*
 * Sends diagnostic ConMon messages from the console. Control and identify messages go unicast to a
 * named device through RequestSendControlMessage. Status and broadcast messages go through a
 * shared base class to RequestSendMonitoringMessage, on the multicast or broadcast channel. Each
 * path builds a TxMessage, wraps it in a TxMessageRequest and assigns a static callback that
 * traces the result's ErrorString. It then submits the request through Client and reports the
 * submission with StandardPrintResult. The callback, not that report, carries the actual outcome.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   /// <summary>
   /// Sends a unicast control message to one named device, tagged with JalveVikId.
   /// </summary>
   class ControlCommand : Command
   {
      public override CmdBase Cmd
      {
         get
         {
            // Takes the mandatory device name shared through CommonDiagnostics plus an optional
            // data argument.
            return new Cmd("CONTrol", "Send a unicast control message using PRIRORA vendor ID, optionally with data.",
                           SendControlMessage, CommonDiagnostics.MandatoryDeviceNameArg, OptionalDataArgument);
         }
      }

      void SendControlMessage(UserArgumentValues args)
      {
         string destination = ExtractMandatoryDeviceName(args);
         // A null name means the argument was missing, so nothing is sent.
         if (destination == null)
            return;

         // The last string labels where the message came from; the payload wraps whatever
         // ExtractOptionalData returned.
         TxMessage message = new TxMessage(destination, JalveVikId, new MessagePayload(ExtractOptionalData(args)),
                                           "Diagnostics.ControlCommand");
         TxMessageRequest controlMessage = new TxMessageRequest(message);
         controlMessage.Callback = PrintControlResult;

         Client.RequestSendControlMessage(controlMessage);
         // This runs straight after submission, so it reports the request itself, while the result
         // is traced later by PrintControlResult.
         StandardPrintResult("Request to send control message to " + destination);
      }

      /// <summary>
      /// Static, so it can serve as the callback without the command instance; it reads the
      /// destination back from the request.
      /// </summary>
      public static void PrintControlResult(TxMessageRequest result)
      {
         Trace.TraceEvent(TraceEventType.Information, 0,
                          "Response to request to send control message to " +
                          result.Message.DestinationDeviceName + ": " + result.ErrorString);
      }
   }

   class IdentifyCommand : Command
   {
      public override CmdBase Cmd
      {
         get
         {
            return new Cmd("IDentify", "Send an identification request to a device.", IdentifyDevice,
                           CommonDiagnostics.MandatoryDeviceNameArg);
         }
      }

      void IdentifyDevice(UserArgumentValues args)
      {
         string deviceName = ExtractMandatoryDeviceName(args);
         if (deviceName == null)
            return;

         // The factory builds the whole identify message, so unlike ControlCommand no vendor ID or
         // payload is chosen here.
         TxMessage query = new IdentifyQueryMessageFactory().BuildMessage(deviceName);

         TxMessageRequest txMessage = new TxMessageRequest(query);
         txMessage.Callback = PrintIdentifyResult;

         Client.RequestSendControlMessage(txMessage);
         StandardPrintResult($"Request to send identify message to {deviceName}");
      }

      public static void PrintIdentifyResult(TxMessageRequest result)
      {
         Trace.TraceEvent(TraceEventType.Information, 0,
                          $"Response to request to send identify message to "
                             + $"{result.Message.DestinationDeviceName}: {result.ErrorString}");
      }
   }

   /// <summary>
   /// Reuses SendMonitoringMessage from the base class and differs from BroadcastCommand only in
   /// the channel it passes.
   /// </summary>
   class StatusCommand : MonitoringMessageCommand
   {
      public override CmdBase Cmd
      {
         get
         {
            return new Cmd("STATus", "Send a multicast status message using PRIRORA vendor ID, optionally with data.",
                           SendStatusMessage, OptionalDataArgument);
         }
      }

      void SendStatusMessage(UserArgumentValues args)
      {
         SendMonitoringMessage(ChannelType.Multicast, ExtractOptionalData(args));
      }
   }

   /// <summary>
   /// Shared sending path for status and broadcast; subclasses supply only the channel and the
   /// optional data.
   /// </summary>
   abstract class MonitoringMessageCommand : Command
   {
      protected void SendMonitoringMessage(ChannelType channel, byte[] data)
      {
         // ChannelType.None produces a warning, and the message is not sent.
         if (channel == ChannelType.None)
         {
            Trace.TraceEvent(TraceEventType.Warning, 0,
                             $"{channel} is invalid for monitoring messages; message not sent.");
            return;
         }
         // No destination name is given, because a monitoring message goes out on a channel rather
         // than to one device.
         TxMessage query = new TxMessage(JalveVikId, new MessagePayload(data), "Diagnostics.MonitoringCommand");
         TxMessageRequest txMessage = new TxMessageRequest(query);
         txMessage.Callback = PrintMonitoringResult;

         // The channel is passed alongside the request rather than stored in the message.
         Client.RequestSendMonitoringMessage(txMessage, channel);
         StandardPrintResult("Request to send monitoring message on " + channel + " channel");
      }

      /// <summary>
      /// Unlike the control and identify callbacks, this one has no destination device to name, so
      /// only the error string is traced.
      /// </summary>
      public static void PrintMonitoringResult(TxMessageRequest result)
      {
         Trace.TraceEvent(
            TraceEventType.Information, 0, $"Response to request to send monitoring message: {result.ErrorString}");
      }
   }

   class BroadcastCommand : MonitoringMessageCommand
   {
      public override CmdBase Cmd
      {
         get
         {
            return new Cmd("BROADcast", "Send a broadcast message using PRIRORA vendor ID, optionally with data.",
                           SendBroadcastMessage, OptionalDataArgument);
         }
      }

      void SendBroadcastMessage(UserArgumentValues args)
      {
         // Broadcast.
         SendMonitoringMessage(ChannelType.Broadcast, ExtractOptionalData(args));
      }
   }
}
