using System;
using System.Diagnostics;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// <para>A command level for sending transmit ConMon messages.</para>
  /// </summary>
  internal class TxMessageCmds : Command
  {
    private readonly CmdLevel cmdLevel;

    internal TxMessageCmds()
    {
      cmdLevel = new CmdLevel("SEND", "Commands that send ConMon messages.");
      cmdLevel.AddCmd(new SendBroadcastCmd().Cmd);
      cmdLevel.AddCmd(new SendControlCmd().Cmd);
      cmdLevel.AddCmd(new IdentifyCmd().Cmd);
      cmdLevel.AddCmd(new SendStatusCmd().Cmd);
    }

    #region Overrides of Command

    /// <inheritdoc />
    public override CmdBase Cmd
    {
      get { return cmdLevel; }
    }

    #endregion
  }

  internal class SendBroadcastCmd : MonitoringMessageCmd
  {
    public SendBroadcastCmd()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("BROADcast", "Send a broadcast message using Fabrikam vendor ID, optionally with data.", SendBroadcast, OptionalDataArgument);
      }
    }

    /// <summary>
    /// <para>Sends a broadcast ConMon message.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void SendBroadcast(UserArgumentValues args)
    {
      SendMonitoringMessage(ChannelType.Broadcast, ExtractOptionalData(args));
    }
  }

  internal class SendStatusCmd : MonitoringMessageCmd
  {
    public SendStatusCmd()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("STATus", "Send a multicast status message using Fabrikam vendor ID, optionally with data.", SendStatus, OptionalDataArgument);
      }
    }

    /// <summary>
    /// <para>Sends a multicast status ConMon message.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void SendStatus(UserArgumentValues args)
    {
      SendMonitoringMessage(ChannelType.Status, ExtractOptionalData(args));
    }
  }

  internal class SendControlCmd : Command
  {
    public SendControlCmd()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("CONTrol", "Send a unicast control message using Fabrikam vendor ID, optionally with data.", SendControl,
          CommonDiagnostics.MandatoryDeviceNameArg, OptionalDataArgument);
      }
    }

    /// <summary>
    /// <para>Sends a directed control ConMon message.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void SendControl(UserArgumentValues args)
    {
      String deviceName = ExtractMandatoryDeviceName(args);
      if (deviceName == null)
      {
        return;
      }

      // A control message is addressed to one named device, unlike monitoring messages, which
      // carry no destination.
      var request = new TxMessageRequest(
        new TxMessage(
          deviceName,
          JalveVikId,
          new MessagePayload(ExtractOptionalData(args)),
          "Diagnostics.ControlCommand"))
      { Callback = SendControlCallback };

      // The printed result reports only whether the request was handed over. The outcome is logged
      // later by SendControlCallback.
      bool sent = ConMonClient.RequestSendControlMessage(request, false);
      StandardPrintResult("Request to send control message to " + deviceName, sent);
    }

    /// <summary>
    /// <para>ConMon message transmit request callback (if request accepted).</para>
    /// </summary>
    ///
    /// <param name="request">the message transmit request</param>
    public static void SendControlCallback(TxMessageRequest request)
    {
      Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send control message to " + request.Message.DestinationDeviceName +
        ": " + request.ResultString);
    }
  }

  internal abstract class MonitoringMessageCmd : Command
  {
    /// <summary>
    /// <para>Sets up a ConMon monitoring message transmit.</para>
    /// </summary>
    ///
    /// <param name="channel">the channel</param>
    /// <param name="data">the data</param>
    protected void SendMonitoringMessage(ChannelType channel, byte[] data)
    {
      if (channel == ChannelType.Control)
      {
        Trace.TraceEvent(TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel);
        return;
      }

      // No destination device is given; the channel passed to RequestSendMonitoringMessage decides
      // where the message goes.
      var request = new TxMessageRequest(
        new TxMessage(
          JalveVikId,
          new MessagePayload(data),
          "Diagnostics.MonitoringCommand"))
      { Callback = SendMonitoringCallback };

      ConMonClient.RequestSendMonitoringMessage(request, channel, false);
      // This is printed as success regardless of the send outcome, which reaches
      // SendMonitoringCallback.
      StandardPrintResult("Request to send monitoring message on " + channel + " channel", true);
    }

    /// <summary>
    /// <para>ConMon message transmit request callback (if request accepted).</para>
    /// </summary>
    ///
    /// <param name="request">the message transmit request</param>
    public static void SendMonitoringCallback(TxMessageRequest request)
    {
      Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send monitoring message: " + request.ResultString);
    }

    protected MonitoringMessageCmd()
    {
    }
  }

  internal class IdentifyCmd : Command
  {
    public IdentifyCmd()
    {
    }

    public override CmdBase Cmd
    {
      get { return new Cmd("IDentify", "Send an identification request to a device.", SendIdentify, CommonDiagnostics.MandatoryDeviceNameArg); }
    }

    /// <summary>
    /// <para>Sends an identify request to a device.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void SendIdentify(UserArgumentValues args)
    {
      String deviceName = ExtractMandatoryDeviceName(args);
      if (deviceName == null)
      {
        return;
      }

      // The factory builds the identify query for the named device. It then goes out on the same
      // unicast control path as CONTrol.
      var request = new TxMessageRequest(new IdentifyQueryMessageFactory().BuildMessage(deviceName))
      { Callback = IdentifyCallback };

      bool sent = ConMonClient.RequestSendControlMessage(request, false);
      StandardPrintResult("Request to send identify message to " + deviceName, sent);
    }

    /// <summary>
    /// <para>ConMon message transmit request callback (if request accepted).</para>
    /// </summary>
    ///
    /// <param name="request">the message transmit request</param>
    public static void IdentifyCallback(TxMessageRequest request)
    {
      Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send identify message to " + request.Message.DestinationDeviceName +
        ": " + request.ResultString);
    }
  }
}
