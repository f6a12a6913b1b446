/*
 * Converts between channel addresses and channel descriptors whose ID is a display number, marked
 * with a leading "*" when extended. UncheckStream goes from an address to a descriptor. It maps
 * the slot to a display number through PathNumMapViewer and builds the ID, subtitle and display
 * name. LoadMenu goes the other way. It parses the ID, picks the sub-host for the extended flag,
 * maps the number back to a slot and walks the slot, its input IO and then a leg. Both directions
 * use Superstore regularity for extended channels and PrivateMenu for the rest, so the two
 * mappings must stay in step.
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
using PRIRORA.PatchRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;
using PathNumMapViewer = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer;

namespace PatchRouting
{
    class IconQueueEditorSerializer : MethodScopeEditorSerializer
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConsoleChannelDestinationTranslator");
        private const string extendedMarker = "*";
        /// <summary>
        /// Optional star then digits. For "*12", group 1 is "*" and group 2 is "12". The match is
        /// unanchored, so the first digit run anywhere in the string is used.
        /// </summary>
        private const string channelIdPattern = @"(\*?)(\d+)";
        private static DomainsManager domainsManager => NetManager.Instance.Domains;

        /// <summary>
        /// A null number gives an empty ID. Otherwise a "*" is prefixed when extended, so 12 with
        /// extended true becomes "*12".
        /// </summary>
        private string FormatChannelId(int? channelNumber, bool extended)
        {
            var path = new StringBuilder();
            if (channelNumber != null)
            {
                path.Append(channelNumber);
                if (extended)
                {
                    path = path.Insert(0, "*");
                }
            }
            return path.ToString();
        }

        /// <summary>
        /// Both outputs are reset before any exit, so a failed parse leaves 0 and false. A digit
        /// run too large for int, such as "99999999999", fails at int.TryParse.
        /// </summary>
        private bool TryParseChannelId(string channelId, out int channelNumber, out bool extended)
        {
            channelNumber = 0;
            extended = false;
            Match sectionMatch = Regex.Match(channelId, channelIdPattern);
            if (!sectionMatch.Success || sectionMatch.Groups.Count != 3)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Channel Number invalid length.");
                return false;
            }
            // Group 1 always succeeds, possibly as an empty match, so the comparison with the
            // marker decides the flag.
            extended = sectionMatch.Groups[1].Success && sectionMatch.Groups[1].Value.Equals(extendedMarker);
            if (!int.TryParse(sectionMatch.Groups[2].Value, out channelNumber))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", sectionMatch.Groups[2].Value, channelId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when the registry has no name for the number and regularity. The
        /// component name is appended after a space only when the IO has more than one sub-domain.
        /// </summary>
        private string FormatDisplayName(Io io, Component component, int channelNumber, AssignerRegularity regularity)
        {
            var displayName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, regularity);

            var name = new StringBuilder();
            if (displayName != null)
            {
                name.Append(displayName);
                // A null io or null sub-domain list makes the comparison false, so only the
                // registry name is used.
                if (io?.SubDomains?.Count() > 1)
                {
                    name.Append(" ");
                    name.Append(component.Name);
                }
            }
            return name.ToString();
        }

        /// <summary>
        /// Reads the component at the address and the IO at its parent address. Returns null when
        /// the sub-host fails the compatibility check.
        /// </summary>
        public VectorTokenEditorSerializer UncheckStream(Address address, out string error)
        {
            error = null;
            var component = domainsManager.GetDomain(address) as Component;
            var io = domainsManager.GetDomain(address.CreateNester()) as Io;

            var subHost = (SubHostID)address.SubHost;

            if (!ProjectQueueEditorSerializer.GenerateAssembly(subHost))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", subHost, address);
                return null;
            }

            // Extended only when Superstore maps to a sub-host ID and that ID equals this
            // address's sub-host.
            bool extended = SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.Superstore, out SubHostID extendedSubHost) && extendedSubHost.Equals(subHost);

            var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(extended ? AssignerRegularity.Superstore : AssignerRegularity.PrivateMenu, (int)address.Slot);
            var channelId = FormatChannelId(displayNumber, extended);

            // The subtitle is the component part of the address, set only for IOs with several
            // sub-domains, matching when FormatDisplayName appends the component name.
            var subTitle = io?.SubDomains?.Count() > 1 ? address.Component.ToString() : string.Empty;

            var displayName = FormatDisplayName(io, component, displayNumber, extended ? AssignerRegularity.Superstore : AssignerRegularity.PrivateMenu);
            return new VectorTokenEditorSerializer(channelId, subTitle, displayName);
        }

        /// <summary>
        /// Returns null on every failure. The error text is set only when the slot is missing
        /// ("channel not configured") or the leg is missing ("channel format mismatch").
        /// </summary>
        public Address? LoadMenu(VectorTokenEditorSerializer channel, out string error)
        {
            error = null;

            if (!TryParseChannelId(channel.Id, out int channelNumber, out bool extended))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", channel.Id);
                return null;
            }

            var subHost = domainsManager.GetDomain(extended ? ProjectQueueEditorSerializer.containerDisposed
                                                            : ProjectQueueEditorSerializer.cancelAvailable) as SubHost;
            if (subHost == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
                return null;
            }

            // Inverse of GetDisplayNumber in UncheckStream: the display number is turned back into
            // a slot number under the same regularity.
            int? slotNumber = PathNumMapViewer.TheViewer.GetRegular(extended ? AssignerRegularity.Superstore : AssignerRegularity.PrivateMenu, channelNumber);

            var slot = subHost.SubDomains.FirstOrDefault(domain => domain.Address.Slot == slotNumber) as Slot;
            if (slot == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", slotNumber);
                error = "channel not configured";
                return null;
            }

            // The input IO is the slot's nested entry with index 1 and RandomAccess style, which
            // the trace message calls IO Input A.
            var inputAddress = slot.Address.CreateNested(1, IoStyle.RandomAccess);

            var io = slot.SubDomains.FirstOrDefault(domain => domain.Address.Equals(inputAddress)) as Io;
            if (io == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", slotNumber);
                return null;
            }

            int leg;
            // A missing, empty or non-numeric Index falls back to leg 1. "2" selects the
            // sub-domain whose Index is 2, not the second in the list.
            if (string.IsNullOrEmpty(channel.Index) || !int.TryParse(channel.Index, out leg))
            {
                leg = 1;
            }

            var legDomain = io.SubDomains.FirstOrDefault(domain => domain.Index == leg);
            if (legDomain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", slotNumber, leg);
                error = "channel format mismatch";
                return null;
            }
            return legDomain.Address;
        }
    }
}
