/*
 * Defines the GUNSUBscribe console command, which ends a global subscription to one monitoring
 * channel type. The handler reads the channel type, builds a global subscription request with
 * CheckSymbol as its callback and submits it to the client's global subscriber. It traces whether
 * the request was accepted or rejected. The callback later traces the response and its error
 * string.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(OptionsList.SymbolList))]
  internal class PaneLoader : OptionsList.SymbolList
  {
    public PaneLoader()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd(
                      "GUNSUBscribe", "Globally unsubscribe from monitoring messages", UnsubscribeGlobally,
                      Command.MandatoryChannelTypeArg);
      }
    }

    void UnsubscribeGlobally(UserArgumentValues args)
    {
      ChannelType channelType;
      // Returns without sending anything when no valid channel type was given.
      if (!Command.ExtractChannelType(args, out channelType)) return;

      var request = new GlobalSubscriptionRequest(channelType)
      {
        Callback = CheckSymbol
      };

      // The result says only whether the request was accepted. The eventual response is logged
      // separately by CheckSymbol, and a rejection is traced as an Error.
      if (Client.GlobalSubscriber.GlobalUnsubscribe(request))
        Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to globally-unsubscribe from " + channelType + " accepted");
      else
        Command.Trace.TraceEvent(TraceEventType.Error, 0, "Request to globally-unsubscribe from " + channelType + " rejected.");
    }

    public static void CheckSymbol(GlobalSubscriptionRequest request)
    {
      Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-unsubscribe from " + request.Channel + ": " + request.ErrorString);
    }
  }
}
