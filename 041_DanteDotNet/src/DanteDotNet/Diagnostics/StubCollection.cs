/*
 * Defines the GSUBscribe console command, which subscribes globally to one monitoring channel
 * type. The handler reads the channel type, builds a global subscription request with
 * CloseSolution as its callback and submits it to the client's global subscriber. It traces
 * acceptance or rejection. The callback later traces the response and its error string.
 */
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(OptionsList.SymbolList))]
  internal class StubCollection : OptionsList.SymbolList
  {
    public StubCollection()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd(
                      "GSUBscribe",
                      "Globally subscribe to monitoring messages", SubscribeGlobally,
                      Command.MandatoryChannelTypeArg);
      }
    }

    void SubscribeGlobally(UserArgumentValues args)
    {
      ChannelType channelType;
      // Returns without sending anything when no valid channel type was given.
      if (!Command.ExtractChannelType(args, out channelType)) return;

      var request = new GlobalSubscriptionRequest(channelType)
      {
        Callback = CloseSolution
      };

      // A rejection here is traced as a Warning, while the matching GUNSUBscribe command traces
      // its rejection as an Error.
      if (Client.GlobalSubscriber.GlobalSubscribe(request))
        Command.Trace.TraceEvent(TraceEventType.Information, 0, "Request to globally-subscribe to " + channelType + " accepted.");
      else
        Command.Trace.TraceEvent(TraceEventType.Warning, 0, "Request to globally-subscribe to " + channelType + " rejected.");
    }

    public static void CloseSolution(GlobalSubscriptionRequest request)
    {
      Command.Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-subscribe to " + request.Channel + ": " + request.ErrorString);
    }
  }
}
