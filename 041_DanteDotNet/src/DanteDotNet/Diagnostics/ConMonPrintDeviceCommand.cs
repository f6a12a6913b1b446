/*
 * Implements a print command that lists the client's per-device channel subscriptions, narrowed by
 * optional single-letter switches for channels and receive statuses and by an optional partial
 * device name. GetArguments turns the two letter-to-enum tables into switch arguments. PrintDevice
 * reads which switches were given, chains one LINQ filter per criterion onto the full subscription
 * list and materialises the result once at the end. Different criteria combine as AND, while
 * several switches of the same kind combine as OR, since each filter tests membership in an array
 * of the chosen values.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ConMonPrintDeviceCommand : ConMon.Command
    {
        public ConMonPrintDeviceCommand()
        {
        }

        /// <summary>
        /// GetArguments and PrintDevice spell the argument name as the literal "device", and both
        /// must match for the typed value to be found.
        /// </summary>
        private const string DeviceArgumentName = "device";

        /// <summary>
        /// Each key letter becomes one switch. Both tables end up in one argument list, so a letter
        /// reused across the two would give the command two switches with the same name.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<ChannelType> ChannelSwitches = new EnumSwitchArgumentsHelper<ChannelType>(new Dictionary<char, ChannelType>
        {
            {
                'k',
                ChannelType.Keepalive
            },
            {
                'm',
                ChannelType.Metering
            },
            {
                's',
                ChannelType.Status
            },
            {
                'c',
                ChannelType.Control
            },
            {
                'l',
                ChannelType.Link
            },
            {
                'b',
                ChannelType.Broadcast
            },
            {
                'v',
                ChannelType.Video
            },
            {
                'e',
                ChannelType.Monitoring
            },
            {
                'a',
                ChannelType.ServiceAdvertisement
            }
        });

        private static readonly EnumSwitchArgumentsHelper<RxStatus> RxStatusSwitches = new EnumSwitchArgumentsHelper<RxStatus>(new Dictionary<char, RxStatus>
        {
            {
                'o',
                RxStatus.JoinRejectedBySwitch
            },
            {
                'i',
                RxStatus.ResolveRejectedByDevice
            },
            {
                't',
                RxStatus.AddressUnresolved
            },
            {
                'n',
                RxStatus.AccessControlFailed
            },
            {
                'z',
                RxStatus.Defaulted
            },
            {
                'p',
                RxStatus.NotGloballyTracked
            },
            {
                'r',
                RxStatus.Tracking
            },
            {
                'x',
                RxStatus.UntrackedWithSignalChange
            },
            {
                'u',
                RxStatus.Unresolved
            },
            {
                'd',
                RxStatus.DeviceNotFound
            }
        });

        /// <summary>
        /// An iterator that yields the optional device argument first, then one switch per channel
        /// letter, then one per status letter. Each switch gets a description formatted from its
        /// enum value, such as "Filter by the Metering channel."
        /// </summary>
        private static IEnumerable<Argument> GetArguments()
        {
            yield return new OptionalArgument("device", "Whole or partial device name to filter by.", new object[0]);
            foreach (SwitchArgument sw in ChannelSwitches.BuildArguments(channel => string.Format("Filter by the {0} channel.", channel)))
            {
                yield return sw;
            }
            foreach (SwitchArgument sw2 in RxStatusSwitches.BuildArguments(status => string.Format("Filter by the {0} receive status.", status)))
            {
                yield return sw2;
            }
            yield break;
        }

        public override CmdBase Cmd
        {
            get
            {
                // ToArray runs the iterator, so the argument list is rebuilt each time the
                // property is read.
                return new Cmd("PrintDevice", "Print device ConMon channel subscriptions; omit switches to print all subscribed channels.", new CmdArgsDelegate(this.PrintDevice), GetArguments().ToArray<Argument>());
            }
        }

        private void PrintDevice(UserArgumentValues arguments)
        {
            // The selected arrays are held in an object so the query lambdas can read them. LINQ
            // is deferred, so the where clauses read these fields only when the final ToArray
            // runs; reassigning a field before then would change the earlier filter too.
            ConMonPrintDeviceCommand.SubscriptionFilter filter = new SubscriptionFilter();
            IEnumerable<ClientSubscription> subscriptions = ConMonClient.DeviceChannelSubscriber.AllSubscriptions.AsEnumerable<ClientSubscription>();
            filter.channels = ChannelSwitches.GetPresentEnumEntries(arguments);
            // An empty array means no channel switch was given, and then no channel filter is
            // added, so every channel passes.
            if (filter.channels.Length != 0)
            {
                Console.WriteLine("Filtering by ConMon channel {0}.", filter.channels.AsString(false, false, " "));
                subscriptions = from subscription in subscriptions
                                where filter.MatchesChannel(subscription)
                                select subscription;
            }
            filter.statuses = RxStatusSwitches.GetPresentEnumEntries(arguments);
            if (filter.statuses.Length != 0)
            {
                Console.WriteLine("Filtering by rx status {0}.", filter.statuses.AsString(false, false, " "));
                subscriptions = from subscription in subscriptions
                                where filter.MatchesStatus(subscription)
                                select subscription;
            }
            string deviceName;
            // The name filter lower-cases both the typed part and each device name and tests for a
            // substring, so "amp" matches "Stage-AMP-2".
            if (arguments.GetValueForArgument("device", out deviceName))
            {
                ConMonPrintDeviceCommand.DeviceNameFilter nameFilter = new ConMonPrintDeviceCommand.DeviceNameFilter();
                Console.WriteLine("Filtering by device name {0}.", deviceName);
                nameFilter.namePart = deviceName.ToLower();
                Func<ClientSubscription, bool> matchesName = new Func<ClientSubscription, bool>(nameFilter.Matches);
                subscriptions = from subscription in subscriptions
                                where matchesName(subscription)
                                select subscription;
            }
            // Enumeration happens here: every stored where clause runs for each subscription
            // before the array is handed on.
            SolutionDirectoryManager.ConnectToolbox(subscriptions.ToArray<ClientSubscription>());
        }
        /// <summary>
        /// Membership tests against the arrays set by PrintDevice. Each method is used only after
        /// its array has been assigned and found non-empty.
        /// </summary>
        private sealed class SubscriptionFilter
        {
            public ChannelType[] channels;
            public RxStatus[] statuses;
            public bool MatchesChannel(ClientSubscription subscription)
            {
                return this.channels.Contains(subscription.Channel);
            }
            public bool MatchesStatus(ClientSubscription subscription)
            {
                return this.statuses.Contains(subscription.RxStatus);
            }
        }

        private sealed class DeviceNameFilter
        {
            public string namePart;
            public bool Matches(ClientSubscription subscription)
            {
                return subscription.DeviceName.ToLower().Contains(this.namePart);
            }
        }
    }
}
