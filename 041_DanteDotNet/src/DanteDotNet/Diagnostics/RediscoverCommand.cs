/*
 * Implements the argument-less REDISCover command. It submits a RediscoverRequest to the shared
 * DanteAPI browser and prints success or failure when the request's callback runs.
 */
using System;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class RediscoverCommand : Command {
    public RediscoverCommand() {}

    public override Cmd Cmd => new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.",
      Rediscover);

    private void Rediscover() {
      Browser browser = DanteAPI.Browser;

      RediscoverRequest request = new RediscoverRequest() {
        Callback = r => {
          if (r.WasSuccessful)
            Console.WriteLine("Rediscovery succeeded.");
          else
            Console.WriteLine("Rediscovery failed.");
        }
      };

      // The outcome is reported only through the callback set above.
      browser.RequestRediscover(request);
    }
  }
}
