/*
 * Implements PrintGlobal, which writes one console line for each channel in the global
 * subscriber's subscription list, showing whether it is globally subscribed to that channel. The
 * command takes no arguments, so its handler has no parameters.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using SolteRen.ConMon;

    internal sealed class ToolbarContext : Command
    {
        public override CmdBase Cmd => new Cmd(@"PrintGlobal", @"Print global ConMon channel subscriptions.", AddEditor);

        private void AddEditor()
        {
            foreach (ChannelType channelType in ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
            {
                System.Console.WriteLine(
                    $@"Channel {channelType}, Subscribed {ConMonClient.GlobalChannelSubscriber.IsGloballySubscribedToChannel(channelType)}");
            }
        }
    }
}
