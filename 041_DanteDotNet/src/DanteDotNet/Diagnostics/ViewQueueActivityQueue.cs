/*
 * Provides shared helpers for routing commands that set or clear subscriptions on receive
 * channels, and exports the "Domains" command group. RegisterOutline and TestMemory turn parsed
 * arguments into a device and its RX or TX channel. ReduceWindow cuts a channel range.
 * OrderAssembly blanks subscriptions, and GenerateActivity pairs RX with TX channels; both group
 * channels by host device and call SetSubscription once per channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The static argument definitions are shared by derived commands, and the helpers read them by
    /// Name, so renaming an argument changes the key used by every lookup.
    /// </summary>
    abstract class ViewQueueActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// Declare some common arguments used by the multichannel commands
        /// </summary>
        protected static readonly Argument lockCount = new MandatoryArgument( "RXDevice", "Name of the receiving (subscribing) device.");

        protected static readonly Argument categoryList = new MandatoryArgument( "RXChannel", "Index of the channel to which the subscription is made.");
        protected static readonly Argument query = new OptionalArgument( "TXDevice",   "Name of the transmitting device (omit to clear subscription).");
        protected static readonly Argument childNames = new OptionalArgument( "TXChannel", "Index of the transmitted channel (omit to clear subscription).");
        /// <summary>
        /// Handle the RX device and RX channel arguments, determining the RxDevice and the first RxChannel to be modified.
        /// </summary>
        protected bool RegisterOutline(UserArgumentValues queryHeader, out RoutingDevice firstRxChannelData, out RxChannel firstRxChannel)
        {
            // The lookup result is not checked. Failure shows up only as a null device from
            // GetOrOpenConnectionToDevice, which prints the requested name.
            queryHeader.GetValueForArgument( lockCount.Name, out var deviceName);
            firstRxChannelData = GetOrOpenConnectionToDevice( deviceName);
            if ( firstRxChannelData == null)
            {
                Console.WriteLine( "Failed to find RX device {0}", deviceName);
                // Out parameters must be assigned on every return path, so the channel is set to
                // null before returning false.
                firstRxChannel = null;
                return false;
            }

            // The parse result is also unchecked, and the int is cast to uint for the index
            // lookup. A null channel returns false with firstRxChannelData still set to the
            // device.
            queryHeader.GetInt32ValueForArgument( categoryList.Name, out var firstChannelIndex);

            firstRxChannel = firstRxChannelData.DeviceRxChannels.GetChannelByIndex( ( uint) firstChannelIndex);
            if ( firstRxChannel == null)
            {
                Console.WriteLine( "Failed to recover RX channel of index {0} from {1}", firstChannelIndex, firstRxChannelData);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Select a sub-range of the channels, starting at the index given by the <paramref name="firstChannelIndex"/> argument and taking the number of entries given by the <paramref name="channelCount"/> argument.
        /// </summary>
        protected static TChannel[] ReduceWindow<TChannel>(UserArgumentValues queryHeader, DeviceChannels<TChannel> channels, string firstChannelIndex, string channelCount)
        where TChannel : Channel
        {
            // An absent or unparsable first-index argument defaults to 0, so the range starts at
            // the first channel.
            if (!queryHeader.GetUInt32ValueForArgument(firstChannelIndex, out var firstIndex))
            {
                firstIndex = 0u;
            }

            TChannel[] allChannels = channels.AllChannels;
            // Returns null rather than an empty array when the start index is past the end, for
            // example 8 channels with a start of 8. An empty channel list gives null for any
            // start.
            if (allChannels.Length <= firstIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, firstIndex);
                return null;
            }

            IEnumerable<TChannel> selected = allChannels.Skip((int)firstIndex);
            // With no count argument, every channel from the start index onward is returned; for
            // example, 8 channels from index 5 gives channels 5, 6 and 7.
            if (queryHeader.GetUInt32ValueForArgument(channelCount, out var count))
            {
                TChannel[] range = selected.Take((int)count).ToArray();
                // Take stops silently at the end, so this length check catches short ranges. For
                // example, 8 channels from index 6 with a count of 4 yields 2, and null is
                // returned. A count of 0 passes and gives an empty array.
                if (range.Length != count)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length, firstIndex, count);
                    return null;
                }

                selected = range;
            }

            return selected.ToArray();
        }

        /// <summary>
        /// Determine whether the <see cref="TxChannel"/> exists, recalling from queryHeader if need be.
        /// </summary>
        protected bool TestMemory(UserArgumentValues queryHeader, out RoutingDevice firstTxChannelData, out TxChannel firstTxChannel)
        {
            // Mirrors RegisterOutline for the TX side, reading TXDevice and TXChannel. If the
            // device lookup returns null, the method prints the name and returns false with
            // firstTxChannel set to null.
            queryHeader.GetValueForArgument( query.Name, out var deviceName);
            firstTxChannelData = GetOrOpenConnectionToDevice( deviceName);
            if ( firstTxChannelData == null)
            {
                Console.WriteLine( "Failed to find TX device {0}", deviceName);
                firstTxChannel = null;
                return false;
            }

            queryHeader.GetInt32ValueForArgument( childNames.Name, out var firstChannelIndex);

            firstTxChannel = firstTxChannelData.DeviceTxChannels.GetChannelByIndex( ( uint) firstChannelIndex);
            if ( firstTxChannel == null)
            {
                Console.WriteLine( "Failed to recover TX channel of index {0} from {1}", firstChannelIndex, firstTxChannelData);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unsubscribe for all channels in the given collection
        /// </summary>
        /// <param name="firstRxChannelData"></param>
        protected static void OrderAssembly(RxChannel[] firstRxChannelData)
        {
            // GroupBy keeps groups in the order each device first appears and keeps channels in
            // input order. One message is printed per device before its channels are set to
            // DanteSubscription.Blank.
            foreach ( IGrouping<RoutingDevice, RxChannel> grouping in firstRxChannelData.GroupBy( rx => rx.HostDevice))
            {
                RoutingDevice device = grouping.Key;
                Console.WriteLine( "Unsubscribing {0} channels at {1}.", grouping.Count(), device);

                foreach ( RxChannel rxChannel in grouping)
                {
                    device.SetSubscription( rxChannel, DanteSubscription.Blank);
                }
            }
        }

        /// <summary>
        /// Given arrays of <paramref name="firstRxChannelData"/> and <paramref name="firstTxChannel"/>, of the same length, pair up the nth <paramref name="firstRxChannelData"/> with the nth <paramref name="firstTxChannel"/> and subscribe.
        /// </summary>
        /// <param name="firstRxChannelData"></param>
        /// <param name="firstTxChannel"></param>
        /// <param name="replaceTxChannels"><see langword="true" /> if the TX channel sequence should be repeated as necessary to match the length of the RX sequence.</param>
        protected static void GenerateActivity(RxChannel[] firstRxChannelData, TxChannel[] firstTxChannel, bool replaceTxChannels = false)
        {
            // There are three cases. Equal lengths pair one to one. Unequal lengths repeat the TX
            // sequence only when replaceTxChannels is true. Otherwise a failure message is printed
            // and nothing is subscribed.
            if ( firstTxChannel.Length == firstRxChannelData.Length)
            {
                FreeNetwork( firstRxChannelData, firstTxChannel);
            }
            else if ( replaceTxChannels)
            {
                // Guards the division below, which would throw DivideByZeroException for an empty
                // TX range.
                if ( firstTxChannel.Length == 0)
                {
                    Console.WriteLine( "FAILED: TX channel range is empty, so can not repeat it to match {0} RX channels.", firstRxChannelData.Length);
                    return;
                }
                // Repeat the TX channels to match the RX channel list
                var replicatedInfradata = (firstRxChannelData.Length / firstTxChannel.Length) + 1;
                // Makes enough copies to cover every RX channel. For example, 5 RX and 2 TX gives
                // 5/2+1 = 3 copies, or 6 TX entries, and Zip ignores the surplus. If TX is longer
                // than RX, 0+1 gives one copy and the trailing TX channels go unused.
                var token2 = Enumerable.Repeat(firstTxChannel, replicatedInfradata).SelectMany( tx => tx);
                FreeNetwork( firstRxChannelData, token2);
            }
            else
            {
                Console.WriteLine( "FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.", firstRxChannelData.Length, firstTxChannel.Length);
            }
        }

        private static void FreeNetwork(RxChannel[] firstRxChannelData, IEnumerable<TxChannel> firstTxChannel)
        {
            // Zip stops at the shorter sequence and calls EditAction only for TX channels that get
            // paired, so surplus repeated TX entries are never converted.
            var token = firstRxChannelData
                .Zip( firstTxChannel.Select(EditAction),
                    // Pair each RX channel with the subscription intended for it
                    (rx, subsc) => new TreeNodeToken<RxChannel, DanteSubscription>( rx, subsc));

            // GroupBy reads the whole zipped sequence before yielding its first group, so an
            // ArgumentException from EditAction is raised before any SetSubscription call.
            foreach ( var grouping in token.GroupBy( subscription => subscription.rxChannel.HostDevice))
            {
                RoutingDevice device = grouping.Key;
                Console.WriteLine( "Subscribing {0} channels at {1}.", grouping.Count(), device);
                foreach ( var rxDante in grouping)
                {
                    device.SetSubscription( rxDante.rxChannel, rxDante.subscription);
                }
            }
        }
        /// <summary>
        /// Builds the subscription a receiver needs from the TX device's browsed name and the TX
        /// channel's name; a channel with no host device throws.
        /// </summary>
        private static DanteSubscription EditAction(TxChannel txChannel)
        {
            RoutingDevice hostDevice;
            if ((hostDevice = txChannel.HostDevice) == null)
            {
                throw new ArgumentException( "Provided TX channel has no host device", nameof( txChannel));
            }

            return new DanteSubscription( hostDevice.Names.BrowsedName, txChannel.Name);
        }
    }


    /// <summary>
    /// Exported through MEF as an ICommand so a composition container can find it; it contributes
    /// the domain commands as one nested level.
    /// </summary>
    [Export( typeof( PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    sealed class ActionProviderActivityQueue : PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        /// <summary>
        /// Built once in the constructor and reused by every AddToLevel call.
        /// </summary>
        private readonly CmdLevel previousPropStoreAndcurrentKeywords;

        public ActionProviderActivityQueue()
        {
            // Each command object is created only to read its Cmd property, which builds a new Cmd
            // bound to that instance's handler; eleven commands are added in this order.
            this.previousPropStoreAndcurrentKeywords = new CmdLevel( "Domains", "Domains commands");
            this.previousPropStoreAndcurrentKeywords.AddCmd( new ConnectionDesignerActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new ProcessTokenActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new TextFileOptionsActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new DatabaseCollectionActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new TextFileTreeActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new ToolboxLoaderActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new TreeNodeResolverActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new FunctionEventArgsActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new DockingPaneDictionaryActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new EditorManagerActivityQueue().Cmd);
            this.previousPropStoreAndcurrentKeywords.AddCmd( new AssistantSetActivityQueue().Cmd);
        }

        public void AddToLevel( CmdLevel level)
        {
            // Adds the whole "Domains" level as a single entry of the given level rather than
            // adding its commands one by one.
            level.AddCmd( this.previousPropStoreAndcurrentKeywords);
        }
    }
}
