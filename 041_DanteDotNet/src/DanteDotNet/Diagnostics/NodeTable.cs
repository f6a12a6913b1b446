/*
 * Registers, through MEF export, the "GSUBscribe" command. It takes a mandatory channel type,
 * builds a global subscription request for it and passes it to the client's global subscriber. The
 * immediate accept or reject answer is traced at once. InsertMenuItem, set as the request's
 * callback, traces the channel and error string when the response arrives.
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
    /// Globally subscribe to monitoring messages
    ///</remarks>
    [Export(typeof(ClientTable.RegistryToken))]
    class NodeTable : ClientTable.RegistryToken
    {
        public NodeTable()
        { }

        /// <summary>
        /// Each read returns a new descriptor with the channel type as its only argument.
        /// </summary>
        public override ToolbarStream Cmd
        {
            get
            {
                string name = "GSUBscribe";
                string description = "Globally subscribe to monitoring messages";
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
            // An unextractable channel type ends the command with no request sent.
            if (!Command.ExtractChannelType(arguments, out channel))
                return;

            var globalSubscriptionRequest = new GlobalSubscriptionRequest(channel) 
            {
                Callback = InsertMenuItem 
            };

            // A rejection here is traced as a Warning, not an Error, and says nothing of the later
            // response.
            if (Client.GlobalSubscriber.GlobalSubscribe(globalSubscriptionRequest))
                Command.Trace.TraceEvent(
                    TraceEventType.Information, 
                    0,
                    "Request to globally-subscribe to " + channel + " accepted.");
            else
                Command.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Request to globally-subscribe to " + channel + " rejected.");
        }


        /// <summary>
        /// This callback will be called with the response to the subscribe request
        /// </summary>
        public static void InsertMenuItem(GlobalSubscriptionRequest request)
        {
            Command.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Response to request to global-subscribe to " + request.Channel + ": " + request.ErrorString);
        }
    }
}
