/*
 * Implements PrintDevice, which lists device channel subscriptions filtered by optional switches
 * and an optional device name. Two switch tables map single letters to channel types and to
 * receive statuses. EnableSelection turns these tables into the command's arguments, and AddEditor
 * reads back which ones were given. Filters of different kinds are combined with AND, and values
 * within one kind with OR. The remaining subscriptions go to ConditionCollection.RebuildServer.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.DanteAPI;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class TreeNodeManager : Command
    {
        #region Constants

        /// <summary>
        /// Name of the optional device filter argument. EnableSelection and AddEditor must both use
        /// this same string.
        /// </summary>
        private const string messageCount = "device";

        /// <summary>
        /// The channel letters do not overlap the status letters below. New entries should keep
        /// both sets disjoint, because both tables become switches of the same command.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<ChannelType> keywordsList =
            new EnumSwitchArgumentsHelper<ChannelType>(
                new Dictionary<char, ChannelType> { { 'k', ChannelType.Global }, { 'm', ChannelType.Monitoring }, { 's', ChannelType.Status }, { 'c', ChannelType.Cobranded }, { 'l', ChannelType.Log }, { 'b', ChannelType.Broadcast }, { 'v', ChannelType.Video }, { 'e', ChannelType.Command }, { 'a', ChannelType.Audio } });

        private static readonly EnumSwitchArgumentsHelper<RxStatus> addressInitialized =
            new EnumSwitchArgumentsHelper<RxStatus>(
                new Dictionary<char, RxStatus> { { 'o', RxStatus.SucceededOnOpen }, { 'i', RxStatus.SucceededOnReceipt }, { 't', RxStatus.ReceiveTimeout }, { 'n', RxStatus.SucceededOnNoMessage }, { 'z', RxStatus.SucceededOnZero }, { 'p', RxStatus.Pending }, { 'r', RxStatus.Rejected }, { 'x', RxStatus.FailedOnNetworkError }, { 'u', RxStatus.FailedOnBadParam }, { 'd', RxStatus.FailedOnBadCommand } });

        #endregion

        public override CmdBase Cmd => new Cmd(
                                           "PrintDevice",
                                           "Print device ConMon channel subscriptions; omit switches to print all subscribed channels.",
                                           AddEditor,
                                           EnableSelection().ToArray());

        private static IEnumerable<Argument> EnableSelection()
        {
            yield return new OptionalArgument(
                messageCount,
                "Whole or partial device name to filter by.");
            foreach (SwitchArgument arg in keywordsList.BuildArguments(keyword => $"Filter by the {keyword} channel."))
            {
                yield return arg;
            }

            foreach (SwitchArgument arg in addressInitialized.BuildArguments(status => $"Filter by the {status} receive status."))
            {
                yield return arg;
            }
        }

        private void AddEditor(UserArgumentValues outputCollection)
        {
            IEnumerable<ClientSubscription> assemblySequence =
                ConMonClient.DeviceChannelSubscriber.AllSubscriptions.AsEnumerable();
            // This is empty when no channel switch is given, which leaves the sequence unfiltered.
            // With switches s and a, only Status and Audio subscriptions remain.
            ChannelType[] channelTypes = keywordsList.GetPresentEnumEntries(outputCollection);
            if (channelTypes.Length > 0)
            {
                System.Console.WriteLine(
                    $@"Filtering by ConMon channel {channelTypes.AsString(false, false, @" ")}.");

                // Where is lazy and captures the array, so no filtering happens until ToArray at
                // the end.
                assemblySequence = assemblySequence.Where(subscription => channelTypes.Contains(subscription.Channel));
            }

            RxStatus[] rxStatus = addressInitialized.GetPresentEnumEntries(outputCollection);
            if (rxStatus.Length > 0)
            {
                System.Console.WriteLine($@"Filtering by rx status {rxStatus.AsString(false, false, @" ")}.");

                assemblySequence = assemblySequence.Where(subscription => rxStatus.Contains(subscription.RxStatus));
            }

            if (outputCollection.GetValueForArgument(messageCount, out string serverName))
            {
                System.Console.WriteLine($@"Filtering by device name {serverName}.");

                // Both sides are lowercased, so the match is a case-insensitive substring test: a
                // filter of "AMP" keeps a device named "stageamp1".
                serverName = serverName.ToLower();
                assemblySequence = assemblySequence.Where(subscription => subscription.DeviceName.ToLower().Contains(serverName));
            }

            // ToArray runs all the chained filters in one pass. If nothing matches, an empty array
            // is passed.
            ConditionCollection.RebuildServer(assemblySequence.ToArray());
        }
    }
}
