/*
 * Translates between routing addresses on channel sub hosts and console channel descriptors made
 * of a display ID, a component name and a channel name. RebuildPath goes from an address to a
 * descriptor: it maps the slot to a display number and puts "*" in front for primary channels.
 * DisconnectBitmap goes the other way: it parses the ID, maps the number back to a regular slot
 * and walks sub host, slot, IO and leg. Both directions look domains up through
 * NetManager.Instance.Domains and make the same primary or regular choice, so a change to one must
 * be mirrored in the other.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PatchRouting
{
    class ConsoleChannelDestinationTranslator : ContextHelperSymbolSite
    {
        /// <summary>
        /// Group 1 is an optional leading asterisk and group 2 is the digits; the pattern is
        /// unanchored, so "ch*12x" matches "*12".
        /// </summary>
        private const string ChannelIdPattern = "(\\*?)(\\d+)";
        private const string PrimaryMarker = "*";
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

        public ConsoleChannelDestinationTranslator() { }

        private static DomainsManager DomainManager => NetManager.Instance.Domains;

        /// <summary>
        /// Returns an empty string for a null number; otherwise returns the digits, with
        /// PrimaryMarker in front when primary, e.g. (12, true) gives "*12" and (7, false) gives
        /// "7".
        /// </summary>
        private string FormatChannelId(int? number, bool isPrimary)
        {
            var component = new StringBuilder();
            if (number == null)
            {
                return component.ToString();
            }
            component.Append(number);

            if (isPrimary)
                component = component.Insert(0, PrimaryMarker);

            return component.ToString();
        }

        /// <summary>
        /// Inverse of FormatChannelId: "*12" yields number 12 and isPrimary true, and "7" yields 7
        /// and false. Both outputs are reset first, so callers see 0 and false whenever false is
        /// returned.
        /// </summary>
        private bool TryParseChannelId(string channelId, out int number, out bool isPrimary)
        {
            number = 0;
            isPrimary = false;
            var groups = Regex.Match(channelId, ChannelIdPattern);
            if (!groups.Success || groups.Groups.Count != 3)
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Channel Number invalid length.");
                return false;
            }
            // Group 1 can succeed with an empty capture when there is no asterisk, so its value is
            // compared as well.
            isPrimary = groups.Groups[1].Success && groups.Groups[1].Value.Equals(PrimaryMarker);
            // Fails for digit runs too large for an int, such as "99999999999", which the regex
            // alone accepts.
            if (int.TryParse(groups.Groups[2].Value, out number))
                return true;

            ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0,
                "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", groups.Groups[2].Value, channelId);
            return false;
        }

        /// <summary>
        /// Returns an empty string when the registry has no display name for the number and
        /// regularity. The component name is appended after a space only when io has more than one
        /// sub domain, and a null io counts as not having more than one.
        /// </summary>
        private string GetChannelName(Io io, Component component, int number, AssignerRegularity regularity)
        {
            var displayNameForChannel = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(number, regularity);
            var stringBuilder = new StringBuilder();
            if (displayNameForChannel != null)
            {
                stringBuilder.Append(displayNameForChannel);

                if (io?.SubDomains?.Count() > 1)
                {
                    stringBuilder.Append(" ");
                    stringBuilder.Append(component.Name);
                }
            }

            return stringBuilder.ToString();
        }

        public ActivatorOptionsSymbolSite RebuildPath(Address address, out string error)
        {
            error = null;

            // The address itself resolves to the component, and its nester address resolves to the
            // enclosing Io domain.
            var component = DomainManager.GetDomain(address) as Component;
            var io = DomainManager.GetDomain(address.CreateNester()) as Io;
            var subHostID = (SubHostID)address.SubHost;

            // An address whose sub host fails this check gives null, with error left null.
            if (!PackageSiteSymbolSite.DisposeFunction(subHostID))
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", subHostID, address);
                return null;
            }

            // The channel is primary only when PrimaryChannels converts to a sub host ID equal to
            // the address's sub host; every other accepted sub host is treated as regular
            // Channels.
            var isPrimary = AssignerRegularity.PrimaryChannels.ToSubHostId(out var primarySubHostID) && primarySubHostID.Equals(subHostID);
            var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(isPrimary ? AssignerRegularity.PrimaryChannels : AssignerRegularity.Channels, (int)address.Slot);

            var display = FormatChannelId(displayNumber, isPrimary);
            // Uses the same more-than-one-sub-domain rule as GetChannelName, so the component part
            // is present exactly when the name also carries the component name.
            var componentName = io?.SubDomains?.Count() > 1 ? address.Component.ToString() : string.Empty;

            var name = this.GetChannelName(io, component, displayNumber, isPrimary ? AssignerRegularity.PrimaryChannels : AssignerRegularity.Channels);

            return new ActivatorOptionsSymbolSite(display, componentName, name);
        }

        /// <summary>
        /// Reverses RebuildPath. It sets error to "channel not configured" for a missing slot or
        /// "channel format mismatch" for a missing leg, and returns null with error null for every
        /// other failure.
        /// </summary>
        public Address? DisconnectBitmap(ActivatorOptionsSymbolSite channel, out string error)
        {
            var matcher = new ChannelMatcher();
            error = null;
            
            if (!TryParseChannelId(channel.Id, out var channelNumber, out bool isPrimary))
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", channel.Id);
                return null;
            }

            // Primary IDs look up the optionsCache domain and regular IDs look up parentLock; the
            // cast gives null when the domain found is not a SubHost.
            var subHost = DomainManager.GetDomain(isPrimary ? PackageSiteSymbolSite.optionsCache : PackageSiteSymbolSite.parentLock) as SubHost;
            if (subHost == null)
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
                return null;
            }
            // Maps the display number back to the slot number for the same regularity that
            // RebuildPath used with GetDisplayNumber.
            matcher.slot = PathNumMapViewer.TheViewer.GetRegular(isPrimary ? AssignerRegularity.PrimaryChannels : AssignerRegularity.Channels, channelNumber);
            var slot = subHost.SubDomains.FirstOrDefault(matcher.MatchesSlot) as Slot;
            if (slot == null)
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", matcher.slot);
                error = "channel not configured";
                return null;
            }
            // The IO wanted is the one nested at position 1 with IoStyle.SourceOrBoth under the
            // slot.
            matcher.ioAddress = slot.Address.CreateNested(1, IoStyle.SourceOrBoth);
            var firstOrDefault = slot.SubDomains.FirstOrDefault(matcher.MatchesIo) as Io;
            if (firstOrDefault == null)
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", matcher.slot);
                return null;
            }

            // A missing or non-numeric Index falls back to leg 1, which replaces the 0 that
            // TryParse writes on failure. A literal "0" is kept as leg 0.
            if (string.IsNullOrEmpty(channel.Index) || !int.TryParse(channel.Index, out matcher.leg))
            {
                matcher.leg = 1;
            }

            var domain = firstOrDefault.SubDomains.FirstOrDefault(matcher.MatchesLeg);
            if (domain == null)
            {
                ConsoleChannelDestinationTranslator.Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", matcher.slot,  matcher.leg);
                error = "channel format mismatch";
                return null;
            }
            return domain.Address;
        }
        /// <summary>
        /// Holds the search keys for the three lookups. Each field must be set before its predicate
        /// is passed to FirstOrDefault, in the order slot, IO address, leg.
        /// </summary>
        private sealed class ChannelMatcher
        {
            public int? slot;
            public Address ioAddress;
            public int leg;

            internal bool MatchesSlot(Domain domain) => domain.Address.Slot == this.slot;

            internal bool MatchesIo(Domain domain) => domain.Address.Equals(ioAddress);

            internal bool MatchesLeg(Domain domain) => domain.Index == leg;
        }
    }
}
