/*
 * Implements the RECONfirm command. It builds a ReconfirmRequest for one named device and submits
 * it to the shared DanteAPI browser, and the request's callback prints whether the reconfirm
 * succeeded.
 */
using System;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class ReconfirmDeviceCommand : Command {
    public ReconfirmDeviceCommand() {}

    public override Cmd Cmd => new Cmd("RECONfirm", "Prompts reconfirmation of a device that may have been removed.",
      Reconfirm, new MandatoryArgument(deviceArg, "The name of the device to reconfirm"));

    const string deviceArg = "device";

    private void Reconfirm(UserArgumentValues args) {
      // When no device value is returned, the method does nothing and prints nothing.
      if (args.GetValueForArgument(deviceArg, out string deviceName)) {
        Browser browser = DanteAPI.Browser;

        ReconfirmRequest request = new ReconfirmRequest(deviceName) {
          Callback = r => {
            if (r.WasSuccessful)
              Console.WriteLine("Reconfirm succeeded.");
            else
              Console.WriteLine("Reconfirm failed.");
          }
        };

        // This method prints no result itself; the outcome appears only when the browser invokes
        // the callback.
        browser.RequestReconfirm(request);
      }
    }
  }
}
