using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command that lists every globally tracked channel with its current subscribed flag.
    /// </summary>
    internal sealed class TreeNodeStreamEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeStreamEditorSerializer"/> class.
        /// </summary>
        public TreeNodeStreamEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public override CmdBase Cmd => new Cmd("PrintGlobal", "Print global ConMon channel subscriptions.", PrintGlobalSubscriptions);

        private void PrintGlobalSubscriptions()
        {
            // Subscribed is queried per channel at print time, so a channel can be listed yet show
            // False.
            foreach (ChannelType channel in ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
                Console.WriteLine($"Channel {channel}, Subscribed {ConMonClient.GlobalChannelSubscriber.IsGloballySubscribedToChannel(channel)}");
        }
    }
}
