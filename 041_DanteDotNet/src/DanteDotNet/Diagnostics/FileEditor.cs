/*
 * Defines the CONTrol console command, which sends a unicast control message, carrying the PRIRORA
 * vendor ID and optional data, to one named device. The handler builds a transmit request, submits
 * it through the client and prints whether the submission succeeded. The static callback attached
 * to the request traces the device's response and its error string when that response arrives
 * later.
 */
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using static PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics;
using static PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;
using static PRIRORA.DanteDotNet.Diagnostics.WindowHelper;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(FileList))]
  internal class FileEditor : FileList
  {
    public FileEditor()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd(
                      "CONTrol",
                      "Send a unicast control message using PRIRORA vendor ID, optionally with data.",
                      SendControlMessage,
                      MandatoryDeviceNameArg, OptionalDataArgument);
      }
    }

    void SendControlMessage(UserArgumentValues args)
    {
      var deviceName = ExtractMandatoryDeviceName(args);
      // Stops when no device name was obtained, so nothing is built or sent.
      if (deviceName == null) return;

      var request = new TxMessageRequest(
        new TxMessage(
          destinationDeviceName: deviceName,
          vendorId: JalveVikId,
          messagePayload: new MessagePayload(ExtractOptionalData(args))
        )
      )
      {
        // Runs when the response arrives, separately from the immediate submission result printed
        // below.
        Callback = IncreaseAddin
      };

      StandardPrintResult(
        "Request to send control message to " + deviceName, Client.RequestSendControlMessage(request)
      );
    }

    public static void IncreaseAddin(TxMessageRequest request)
    {
      Command.Trace.TraceEvent(
        TraceEventType.Information, 0,
        "Response to request to send control message to " + request.Message.DestinationDeviceName + ": "
        + request.ErrorString
      );
    }
  }
}
