/*
 * Registers, through MEF export, the "GUNSUBscribe" command, which takes a mandatory channel type
 * and asks the client's global subscriber to drop the global subscription for that channel.
 * Execute logs right away whether the request was accepted or rejected. The response arrives later
 * through RebuildConfig, which the request carries as its callback and which logs the channel with
 * the returned error string.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using Log = PRIRORA.Severity.LogAggregator;

using PRIRORA.CmdInterp;
using ReferenceLoader;

using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    ///<remarks>
    /// Globally unsubscribe from monitoring messages
    ///</remarks>
    [Export(typeof(ClientTable.RegistryToken))]
    class ControlQueue : ClientTable.RegistryToken
    {
        public ControlQueue()
        { }

        /// <summary>
        /// Builds a fresh command descriptor on every read, with one channel-type argument.
        /// </summary>
        public override ToolbarStream Cmd
        {
            get
            {
                string name = "GUNSUBscribe";
                string description = "Globally unsubscribe from monitoring messages";
                StoreSet action = Execute;
                SolutionLoader[] arguments = new SolutionLoader[]
                {
                    Command.MandatoryChannelTypeArg
                };

                return new TeltanexScope(
                    name,
                    description,
                    action,
                    arguments);

            }
        }

        private void Execute(IconDesigner arguments)
        {
            ChannelType channel;
            // If the channel type cannot be extracted, the command stops before any request is
            // built.
            if (!Command.ExtractChannelType(arguments, out channel))
                return;

            var globalSubscriptionRequest = new GlobalSubscriptionRequest(channel)
            { 
                Callback = RebuildConfig 
            };

            // A rejection is traced at Error level and acceptance as Information; either way, only
            // the immediate answer is reported here, not the later response.
            if (Client.GlobalSubscriber.GlobalUnsubscribe(globalSubscriptionRequest))
                Command.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Request to globally-unsubscribe from " + channel + " accepted");
            else
                Command.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Request to globally-unsubscribe from " + channel + " rejected.");
        }


        /// <summary>
        /// This callback will be called with the response to the unsubscribe request
        /// </summary>
        public static void RebuildConfig(GlobalSubscriptionRequest request)
        {
            Command.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to global-unsubscribe from " + request.Channel + ": " + request.ErrorString);
        }
    }
}
