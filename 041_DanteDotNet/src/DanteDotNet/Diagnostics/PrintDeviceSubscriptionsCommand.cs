/*
 * Implements a console command that lists the ConMon client's device channel subscriptions. The
 * list can be narrowed by channel type switches, receive status switches and a partial device
 * name. Two static helpers map single-letter switches to enum values; they build the command's
 * switch arguments and also read which switches the user gave. Filters are chained as lazy Where
 * clauses over AllSubscriptions, so filters combine with AND. Nothing is evaluated until the final
 * ToArray hands the result to SubscriptionPrinter.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Command to print the device ConMon channel subscriptions.
	/// </summary>
	internal sealed class PrintDeviceSubscriptionsCommand : Command
	{
		#region Private constants

		private const string DeviceArgumentName = "device";

		#endregion

		#region Private static fields

		/// <summary>
		/// These letters and those in rxStatusSwitches end up as switches of one command, and the
		/// two tables use distinct letters.
		/// </summary>
		private static readonly EnumSwitchArgumentsHelper<ChannelType> channelTypeSwitches =
				new EnumSwitchArgumentsHelper<ChannelType>
				(
					new Dictionary<char, ChannelType>
					{
							{'k', ChannelType.Tx       },
							{'m', ChannelType.Monitor  },
							{'s', ChannelType.ConMonRx },
							{'c', ChannelType.ConMonTx },
							{'l', ChannelType.Latency  },
							{'b', ChannelType.Best1sPpm},
							{'v', ChannelType.Rx       },
							{'e', ChannelType.Error    },
							{'a', ChannelType.Arp      },
					}
				);

		private static readonly EnumSwitchArgumentsHelper<RxStatus> rxStatusSwitches =
				new EnumSwitchArgumentsHelper<RxStatus>
				(
					new Dictionary<char, RxStatus>
					{
							{'o', RxStatus.Extra1          },
							{'i', RxStatus.Extra3          },
							{'t', RxStatus.FindSelf        },
							{'n', RxStatus.Extra2          },
							{'z', RxStatus.NotSubscribed   },
							{'p', RxStatus.NotSet          },
							{'r', RxStatus.Paused          },
							{'x', RxStatus.NoMemory        },
							{'u', RxStatus.Unsubscribing   },
							{'d', RxStatus.NotSubscribing  },
					}
				);

		#endregion

		#region Public overriding instance properties

		public override CmdBase Cmd =>
				new Cmd("PrintDevice",
				        "Print device ConMon channel subscriptions; "
				                             + "omit switches to print all subscribed channels.",
				        arguments => PrintByDevice(arguments),
				        BuildArguments().ToArray());

		#endregion

		#region Private static methods

		/// <summary>
		/// Generates the arguments for the command options.
		/// </summary>
		private static IEnumerable<Argument> BuildArguments()
		{
			// Arguments come out in a fixed order: the device filter, then the channel switches,
			// then the status switches. ToArray in Cmd keeps that order in the argument array.
			yield return new OptionalArgument(DeviceArgumentName, "Whole or partial device name to filter by.");

			foreach (SwitchArgument switchArgument in channelTypeSwitches.BuildArguments(channel => $"Filter by the {channel} channel."))
			{
				yield return switchArgument;
			}

			foreach (SwitchArgument switchArgument in rxStatusSwitches.BuildArguments(status => $"Filter by the {status} receive status."))
			{
				yield return switchArgument;
			}
		}

		private void PrintByDevice(UserArgumentValues arguments)
		{
			IEnumerable<ClientSubscription> items =
					DanteAPI.ConMonClient.DeviceChannelSubscriber.AllSubscriptions;

			#region Filter by chennel

			// With no channel switches given, the array is empty and this filter is skipped. With
			// the k and v switches, for example, only Tx and Rx subscriptions remain.
			ChannelType[] typeList = channelTypeSwitches.GetPresentEnumEntries(arguments);

			if (typeList.Length > 0)
			{
				Console.WriteLine("Filtering by ConMon channel {0}.", typeList.AsString());
				items = items.Where(subscription => typeList.Contains(subscription.Channel));
			}

			#endregion

			#region Filter by receive status

			// Works like the channel filter: an empty array leaves the items unfiltered. Otherwise
			// a subscription must also match one of the chosen receive statuses.
			RxStatus[] statusList = rxStatusSwitches.GetPresentEnumEntries(arguments);

			if (statusList.Length > 0)
			{
				Console.WriteLine("Filtering by rx status {0}.", statusList.AsString());
				items = items.Where(subscription => statusList.Contains(subscription.RxStatus));
			}

			#endregion

			#region Filter by device name

			// Matching is a case-insensitive substring test made by lowering both sides, so a
			// filter of "amp" keeps a device named "Stage-AMP-2".
			if (arguments.GetValueForArgument(DeviceArgumentName, out string deviceName))
			{	
				Console.WriteLine("Filtering by device name {0}.", deviceName);
				string deviceNameLower = deviceName.ToLower();
				items = items.Where
				(
						subscription => subscription.DeviceName
						                            .ToLower()
						                            .Contains(deviceNameLower)
				);
			}

			#endregion

			// ToArray runs every chained filter once here, and the printer receives the resulting
			// fixed array.
			SubscriptionPrinter.PrintSubscriptions(items.ToArray());
		}
		#endregion
	}
}
