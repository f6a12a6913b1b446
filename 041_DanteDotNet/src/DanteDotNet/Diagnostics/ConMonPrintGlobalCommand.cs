/*
 * Implements a parameterless command that walks the client's global channel subscriptions. For
 * each channel listed there, it prints the channel and whether IsGloballySubscribedToChannel
 * reports it as subscribed.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using System;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ConMonPrintGlobalCommand : ConMon.Command
    {
        public ConMonPrintGlobalCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("PrintGlobal", "Print global ConMon channel subscriptions.", new CmdDelegate(this.PrintGlobal));
            }
        }

        private void PrintGlobal()
        {
            // AllSubscriptions here yields channel types, not the per-device ClientSubscription
            // objects of the device subscriber.
            foreach (global::SolteRen.ConMon.ChannelType channel in ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
            {
                Console.WriteLine("Channel {0}, Subscribed {1}", channel, ConMonClient.GlobalChannelSubscriber.IsGloballySubscribedToChannel(channel));
            }
        }
    }
}
