/*
 * Translates between console channel input addresses on the Signal Router or Audio Router
 * sub-hosts and bookmarks made of a channel ID, a leg index and a display name. CheckDatabase
 * builds the bookmark: it checks the sub-host, decides which router the address belongs to, turns
 * the slot into a display number, prefixes Audio Router IDs with "*", and fills index and name
 * with leg details only when the IO has several legs. SelectDockingPane reverses it, parsing the
 * ID, mapping the number back to a slot and walking slot, input IO and leg to the address.
 * Failures log and return null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace PatchRouting
{
    /// <summary>
    ///     Patch destination translator for <see cref="ConsoleSubHostId" />
    /// </summary>
    internal class MemoryManagerMethodTree : ProcessScopeMethodTree
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("ConsoleChannelDestinationTranslator");

        /// <summary>
        ///     Format for the bottom line channel device encapsulation.
        /// </summary>
        private const string ChannelPrefix = "*";

        /// <summary>
        ///     Parses the Bottom Line Channel from the right bottom line channel formatted string.
        /// </summary>
        private const string ChannelIdPattern = @"(\*?)(\d+)";

        /// <summary>
        ///     Convenience method for accessing the domains manager.
        /// </summary>
        private static DomainsManager DomainManager => NetManager.Instance.Domains;

        /// <summary>
        /// Builds the bookmark ID: 12 becomes "12" for the Signal Router and "*12" for the Audio
        /// Router; with no number the ID is empty and no prefix is added.
        /// </summary>
        private string FormatChannelId(int? channelNumber, bool isAudioRouter)
        {
            var builder = new StringBuilder();

            if (channelNumber.HasValue)
            {
                builder.Append(channelNumber);

                if (isAudioRouter)
                    builder = builder.Insert(0, ChannelPrefix);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Regex.Match is not anchored, so it takes the first optional star plus digit run anywhere
        /// in the ID: "*12" gives 12 with the Audio Router flag, "ch7" gives 7 without it, and an
        /// ID with no digits fails.
        /// </summary>
        private bool TryParseChannelId(string channelId, out int channelNumber, out bool isAudioRouter)
        {
            channelNumber = default(int);
            isAudioRouter = false;

            var match = Regex.Match(channelId, ChannelIdPattern);

            if (!match.Success || match.Groups.Count != 3)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                               "Channel Number invalid length.");

                return false;
            }

            // Group 1 always succeeds because it may match nothing, so the flag really comes from
            // its value being the star.
            isAudioRouter = match.Groups[1].Success && match.Groups[1].Value.Equals(ChannelPrefix);

            // A digit run too long for an int fails here even though the pattern matched.
            if (!int.TryParse(match.Groups[2].Value, out channelNumber))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                               "Cannot parse channel number from \"{0}\" (ID: \"{1}\")",
                               match.Groups[2].Value, channelId);

                return false;
            }

            return true;
        }

        /// <summary>
        /// When the registry has no name for the channel the result is empty, even for a multi-leg
        /// channel; otherwise the component name is appended after a space whenever the IO has more
        /// than one sub-domain.
        /// </summary>
        private string GetChannelName(Io io, Component component, int channelNumber,
                                      AssignerRegularity regularity)
        {
            string displayName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, regularity);

            var builder = new StringBuilder();

            if (displayName != null)
            {
                builder.Append(displayName);

                if (io?.SubDomains?.Count() > 1)
                {
                    builder.Append(" ");

                    builder.Append(component.Name);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Callback to create a boomark for the provided address.
        ///     <para>
        ///     The <paramref name="address" /> is expected to be a logical patch routing input (Signal Router
        ///     <see cref="SubHost" /> or Audio Router <see cref="SubHost" />).
        ///     </para>
        /// </summary>
        /// <param name="address"> The input address to be bookmarked. </param>
        /// <param name="error"> Error, if any </param>
        /// <returns> Null iff an error occurred. </returns>
        public MenuTreeMethodTree CheckDatabase(Address address,
                                                out string error)
        {
            error = null;

            // Both lookups use as-casts, so a domain of another kind gives null; a null io is
            // treated below as a single-leg channel.
            var component = MemoryManagerMethodTree.DomainManager.GetDomain(address) as Component;
            // The IO is fetched at address.CreateNester(); its sub-domain count decides whether
            // the channel is multi-leg.
            var io = MemoryManagerMethodTree.DomainManager.GetDomain(address.CreateNester()) as Io;

            var subHostId = (SubHostID) address.SubHost;
            // Addresses on a sub-host that RegistrySiteMethodTree.AllocateBookmark rejects are
            // logged and yield no bookmark.
            if (!RegistrySiteMethodTree.AllocateBookmark(subHostId))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "SubHost {0} is not compatible with channel path (Address: {1})",
                    subHostId,
                    address);

                return null;
            }

            // Audio Router only when that regularity maps to a sub-host ID equal to this
            // address's; every other accepted sub-host is handled as Signal Router.
            var isAudioRouter = SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.AudioRouter, out var audioSubHostId) 
                && audioSubHostId.Equals(subHostId);

            // Converts the slot to the user-facing channel number for the chosen router;
            // SelectDockingPane reverses this with GetRegular.
            int channelNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(
                isAudioRouter ? AssignerRegularity.AudioRouter : AssignerRegularity.SignalRouter, address.Slot);

            var channelId = FormatChannelId(channelNumber, isAudioRouter);

            // The index carries the component number only for multi-leg channels; single-leg
            // channels leave it empty, which SelectDockingPane reads back as leg 1.
            var channelIndex = (io?.SubDomains?.Count() ?? 0) > 1
                ? address.Component.ToString()
                : string.Empty;

            var channelName = GetChannelName(io, component, channelNumber,
                                             isAudioRouter
                                                 ? AssignerRegularity.AudioRouter
                                                 : AssignerRegularity.SignalRouter);

            return new MenuTreeMethodTree(channelId, channelIndex, channelName);
        }

        public Address? SelectDockingPane(MenuTreeMethodTree bookmark,
                                          out string error)
        {
            error = null;

            if (!TryParseChannelId(bookmark.Id, out var channelNumber, out var isAudioRouter))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to parse ChannelID \"{0}\"", bookmark.Id);

                return null;
            }

            // The star decides which patch sub-host is searched: previousLine for starred IDs,
            // childWrapper otherwise.
            if (!(MemoryManagerMethodTree.DomainManager.GetDomain(isAudioRouter ? RegistrySiteMethodTree.previousLine : RegistrySiteMethodTree.childWrapper) is SubHost patchSubHost))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve Channels SubHost");

                return null;
            }

            // The display number is mapped back to a slot number, so "*12" uses the Audio Router
            // mapping of 12 and "12" the Signal Router mapping.
            var slotNumber = PathNumMapViewer.TheViewer.GetRegular(isAudioRouter ? AssignerRegularity.AudioRouter : AssignerRegularity.SignalRouter,
                                           channelNumber);

            if (!(patchSubHost.SubDomains.FirstOrDefault(domain => domain.Address.Slot == slotNumber) is Slot channelSlot))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve Channel {0} Slot", slotNumber);

                // Only this case and the missing leg fill error; the other failures return null
                // with error still null.
                error = @"channel not configured";

                return null;
            }

            // The channel's input is looked for at nested index 1 of the slot with Input style,
            // and its legs among that IO's sub-domains.
            var inputAddress =
                channelSlot.Address.CreateNested(1, IoStyle.Input);

            if (!(channelSlot.SubDomains.FirstOrDefault(domain => domain.Address.Equals(inputAddress)) is Io channelIo))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve Channel {0} IO Input A", slotNumber);

                return null;
            }

            int legIndex;

            // An empty or non-numeric index falls back to leg 1.
            if (string.IsNullOrEmpty(bookmark.Index) || !int.TryParse(bookmark.Index, out legIndex))
                legIndex = 1;

            // Legs are matched by domain Index, so a leg number the channel lacks ends in "channel
            // format mismatch".
            var componentUser = channelIo.SubDomains.FirstOrDefault(domain => domain.Index == legIndex);

            if (componentUser == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                               "Failed to retrieve Channel {0} Leg {1}",
                               slotNumber, legIndex);

                error = @"channel format mismatch";

                return null;
            }

            return componentUser.Address;
        }
    }
}
