/*
 * Implements the argument-less RESTart command. It sends a RestartRequest to the shared DanteAPI
 * browser, and the request's callback prints whether the restart succeeded.
 */
using System;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class RestartBrowsingCommand : Command {
    public RestartBrowsingCommand() {}

    public override Cmd Cmd => new Cmd("RESTart", "Restart browsing using last used settings.",
      Restart);

    private void Restart() {
      Browser browser = DanteAPI.Browser;

      RestartRequest request = new RestartRequest() {
        Callback = r => {
          if (r.WasSuccessful)
            Console.WriteLine("Restart succeeded.");
          else
            Console.WriteLine("Restart failed.");
        }
      };

      // Nothing is printed here; the callback alone reports the result.
      browser.RequestRestart(request);
    }
  }
}
