/*
 * Base class for subscription commands, supplying shared RX and TX arguments and helpers.
 * TryGetRxChannel and TryGetTxChannel resolve one channel from a device name and index pair.
 * GetChannelRange slices a device's channel list by optional start and count arguments. Subscribe
 * and ClearSubscriptions then apply subscriptions to RX channels, grouping them by host device so
 * that each device gets one console line followed by one SetSubscription call per channel.
 */
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal abstract class SubscriptionCommandBase : Command
	{
		protected static readonly Argument rxDeviceArgument = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");
		protected static readonly Argument rxChannelArgument = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");
		protected static readonly Argument txDeviceArgument = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");
		protected static readonly Argument txChannelArgument = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");

		/// <summary>
		/// Returns false with a console message in two cases: the device cannot be obtained, which
		/// leaves rxChannel null, or the index has no channel, which leaves rxDevice set and
		/// rxChannel null.
		/// </summary>
		protected bool TryGetRxChannel(UserArgumentValues args, out RoutingDevice rxDevice, out RxChannel rxChannel)
		{
			args.GetValueForArgument(rxDeviceArgument.Name, out var rxDeviceName);

			rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);

			if (rxDevice == null)
			{
				Console.WriteLine("Failed to find RX device {0}", rxDeviceName);
				rxChannel = null;
				return false;
			}

			// The index is read as a signed int and cast to uint for the lookup.
			args.GetInt32ValueForArgument(rxChannelArgument.Name, out var channelIndex);

			rxChannel = rxDevice.DeviceRxChannels.GetChannelByIndex((uint)channelIndex);

			if (rxChannel == null)
			{
				Console.WriteLine("Failed to recover RX channel of index {0} from {1}", channelIndex, rxDevice);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors TryGetRxChannel for the transmit side, with the same failure messages and the
		/// same out values.
		/// </summary>
		protected bool TryGetTxChannel(UserArgumentValues args, out RoutingDevice txDevice, out TxChannel txChannel)
		{
			args.GetValueForArgument(txDeviceArgument.Name, out var txDeviceName);

			txDevice = GetOrOpenConnectionToDevice(txDeviceName);

			if (txDevice == null)
			{
				Console.WriteLine("Failed to find TX device {0}", txDeviceName);
				txChannel = null;
				return false;
			}

			args.GetInt32ValueForArgument(txChannelArgument.Name, out var channelIndex);

			txChannel = txDevice.DeviceTxChannels.GetChannelByIndex((uint)channelIndex);

			if (txChannel == null)
			{
				Console.WriteLine("Failed to recover TX channel of index {0} from {1}", channelIndex, txDevice);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a new array starting at the start index, which defaults to 0. It holds count
		/// channels, or runs to the end if count is omitted. It returns null with a message when
		/// the range does not fit.
		/// </summary>
		protected static TChannel[] GetChannelRange<TChannel>(UserArgumentValues args, DeviceChannels<TChannel> channels, string startArgumentName, string countArgumentName) where TChannel : Channel
		{
			if (!args.GetUInt32ValueForArgument(startArgumentName, out var startIndex))
			{
				startIndex = 0u;
			}

			TChannel[] allChannels = channels.AllChannels;

			// Requiring startIndex to be below the length also keeps the int cast below within
			// range.
			if (allChannels.Length <= startIndex)
			{
				Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, startIndex);
				return null;
			}

			var range = allChannels.Skip((int)startIndex);

			if (args.GetUInt32ValueForArgument(countArgumentName, out var count))
			{
				TChannel[] taken = range.Take((int)count).ToArray();

				// Take stops at the end of the list, so a shortfall shows up as a length mismatch.
				// With 8 channels, start 6 and count 4, Take yields 2 and the method returns null.
				// A count of 0 yields an empty array.
				if (taken.Length != count)
				{
					Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length, startIndex, count);
					return null;
				}

				range = taken;
			}

			return range.ToArray();
		}

		protected static void ClearSubscriptions(RxChannel[] rxChannels)
		{
			// Grouping by host device prints one count per device, and channels keep their input
			// order within each group.
			foreach (var group in rxChannels.GroupBy(rxChannel => rxChannel.HostDevice))
			{
				RoutingDevice device = group.Key;

				Console.WriteLine("Unsubscribing {0} channels at {1}.", group.Count(), device);

				foreach (RxChannel rxChannel in group)
				{
					device.SetSubscription(rxChannel, DanteSubscription.Blank);
				}
			}
		}

		protected static void Subscribe(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeatTxChannels = false)
		{
			// Equal lengths pair the channels one to one; two empty arrays apply nothing and print
			// nothing.
			if (txChannels.Length == rxChannels.Length)
			{
				ApplySubscriptions(rxChannels, txChannels);
			}
			else if (repeatTxChannels && txChannels.Length > 0)
			{
				// One extra repetition guarantees enough TX entries; Zip drops the surplus.
				// Example: 5 RX, 2 TX gives 3 repeats, 6 entries, 5 used. An empty TX array
				// never reaches this branch.
				int repeatCount = rxChannels.Length / txChannels.Length + 1;

				var repeatedTxChannels = Enumerable.Repeat(txChannels, repeatCount).SelectMany(sequence => sequence);

				ApplySubscriptions(rxChannels, repeatedTxChannels);
			}
			else
			{
				Console.WriteLine(
					"FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX " +
					"channel sequence was not requested, so can not perform subscriptions.",
					rxChannels.Length,
					txChannels.Length);
			}
		}

		private static void ApplySubscriptions(RxChannel[] rxChannels, System.Collections.Generic.IEnumerable<TxChannel> txChannels)
		{
			// Zip stops at the shorter sequence, so surplus TX entries are dropped. GroupBy reads
			// the whole zipped sequence before yielding the first group, so an exception from
			// CreateSubscription is thrown before any SetSubscription call is made.
			foreach (var group in
				rxChannels.Zip(
					txChannels.Select(txChannel => CreateSubscription(txChannel)),
					(rxChannel, subscription) => new OutlineType<RxChannel, DanteSubscription>(rxChannel, subscription))
				.GroupBy(pair => pair.rxChannel.HostDevice))
			{
				RoutingDevice device = group.Key;

				Console.WriteLine("Subscribing {0} channels at {1}.", group.Count(), device);

				foreach (var pair in group)
				{
					device.SetSubscription(pair.rxChannel, pair.subscription);
				}
			}
		}

		private static DanteSubscription CreateSubscription(TxChannel txChannel)
		{
			RoutingDevice device = txChannel.HostDevice;
			if (device == null)
				throw new ArgumentException("Provided TX channel has no host device", nameof(txChannel));

			// The subscription names the TX device by its provisional name and the channel by its
			// own name.
			var deviceName = device.Names.ProvisionalName;
			return new DanteSubscription(deviceName, txChannel.Name);
		}
	}
}
