/*
 * Translates between routing addresses on channel subhosts and channel destination records, in
 * both directions. CleanAspect builds a record from an address with three parts: the display
 * channel number, prefixed with "*" for the dual-port subhost; a leg taken from the component when
 * the Io has more than one subdomain; and a display name from the registry. SortVector reverses
 * this. It parses the Id, picks the dual or normal channel subhost, and maps the channel back to a
 * slot. It then walks from the slot to its input Io and on to the leg, and returns the leg's
 * address.
 */
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
    internal class DeploymentProviderDriveConverter : StoreOptionsDriveConverter
    {
        /// <summary>
        /// Marks a dual-port channel in the Id text; channel 5 on the dual port formats as "*5".
        /// </summary>
        private const string DualPrefix = "*";
        /// <summary>
        /// Group 1 captures an optional leading "*" and group 2 the digits; the match is
        /// unanchored, so "ab*12x" still yields dual true and channel 12.
        /// </summary>
        private const string ChannelIdPattern = "(\\*?)(\\d+)";

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

        private static DomainsManager DomainManager
        {
            get { return NetManager.Instance.Domains; }
        }

        /// <summary>
        /// Returns an empty string when channel has no value; the dual prefix is added only in
        /// front of an existing number.
        /// </summary>
        private string FormatChannelNumber(int? channel, bool dual)
        {
            var builder = new StringBuilder();
            if (channel.HasValue)
            {
                builder.Append(channel);
                if (dual)
                    builder = builder.Insert(0, DualPrefix);
            }
            return builder.ToString();
        }

        private bool TryParseChannelId(string id, out int channel, out bool dual)
        {
            channel = 0;
            dual = false;

            var m = Regex.Match(id, ChannelIdPattern);
            // The pattern always defines three groups, so in practice only a failed match, such as
            // an Id with no digits, takes this branch.
            if (!m.Success || m.Groups.Count != 3)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Channel Number invalid length.");
                return false;
            }

            dual = m.Groups[1].Success && m.Groups[1].Value.Equals(DualPrefix);

            // A digit run beyond int range, such as "99999999999", fails here and the Id is
            // rejected.
            if (!int.TryParse(m.Groups[2].Value, out channel))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", m.Groups[2].Value, id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string if the registry has no name for the channel. The subhost name is
        /// appended only when the Io has more than one subdomain, matching when a leg is exported.
        /// </summary>
        private string GetChannelName(Io io, Component subhost, int channelNumber, AssignerRegularity pref)
        {
            var channelName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, pref);

            var source = new StringBuilder();
            if (!ReferenceEquals(channelName, null))
            {
                source.Append(channelName);
                if (io?.SubDomains?.Count() > 1) { source.Append(" "); source.Append(subhost.Name); }
            }

            return source.ToString();
        }

        public DriveStackDriveConverter CleanAspect(Address address, out string err)
        {
            var manager = DomainManager;
            err = null;

            // Find channel mapped to address
            var subHost = manager.GetDomain(address) as Component;
            // The nester address resolves to the Io, whose subdomain count decides whether a leg
            // and a subhost suffix are exported.
            var io = manager.GetDomain(address.CreateNester()) as Io;

            var subHostId = (SubHostID)address.SubHost;

            if (!BitmapLayoutDriveConverter.DisposeGroup(subHostId))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", subHostId, address);
                return null;
            }

            // The address counts as dual-port when the PerDryChan regularity maps to a subhost id
            // and that id equals this address's subhost.
            var isDualPort = SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.PerDryChan, out var routingSubHostId) && routingSubHostId.Equals(subHostId);

            // Channel coming from dual Port (inputA)
            var channel = PathNumMapViewer.TheViewer.GetDisplayNumber(isDualPort ? AssignerRegularity.PerDryChan : AssignerRegularity.PerChan, address.Slot);
            
            var destChannelNumber = FormatChannelNumber(channel, isDualPort);
            // Leg is empty when the Io is missing or has at most one subdomain; otherwise it is
            // the address component as text.
            var destChannelLeg = io?.SubDomains == null || io.SubDomains.Count() <= 1 ? string.Empty : address.Component.ToString();
            var destChannelName = GetChannelName(io, subHost, channel, isDualPort ? AssignerRegularity.PerDryChan : AssignerRegularity.PerChan);

            return new DriveStackDriveConverter(destChannelNumber, destChannelLeg, destChannelName);
        }

        public Address? SortVector(DriveStackDriveConverter destination, out string err)
        {
            // Parsing ID (\*?)(\d+)
            // Match1 = potential connection prefix
            // Match2 = Channel Number
            err = null;
            int channel;
            bool dual;
            if (!TryParseChannelId(destination.Id, out channel, out dual))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", destination.Id);
                return null;
            }

            // Find Subhost Channel A
            var subHost = DomainManager.GetDomain(dual ? BitmapLayoutDriveConverter.syncObjectLength : BitmapLayoutDriveConverter.reasonCount) as SubHost;
            if (ReferenceEquals(subHost, null))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
                return null;
            }

            // Convert channel to slot
            var channelSlot = PathNumMapViewer.TheViewer.GetRegular(dual ? AssignerRegularity.PerDryChan : AssignerRegularity.PerChan, channel);

            // Find Slot by channel
            var slot = subHost.SubDomains.FirstOrDefault((i) => i.Address.Slot == channelSlot) as Slot;
            if (ReferenceEquals(slot, null))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", channelSlot);
                // Setting err makes the importer show this text on the status bar; failures that
                // leave err null are only traced.
                err = "channel not configured";
                return null;
            }

            // Find IO
            var ioAddress = slot.Address.CreateNested(1, RoutingAssignerArgs.IoStyle.Input);
            var io = slot.SubDomains.FirstOrDefault((i) => i.Address.Equals(ioAddress)) as Io;
            if (ReferenceEquals(io, null))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", channelSlot);
                return null;
            }

            // check for connection leg
            int connection;
            // A missing or non-numeric leg defaults to 1, so the empty leg CleanAspect writes for
            // single-leg Ios maps to leg 1.
            if (string.IsNullOrEmpty(destination.Index) || !int.TryParse(destination.Index, out connection))
            {
                connection = 1;
            }

            // Find Connection Leg
            var subDomain = io.SubDomains.FirstOrDefault((i) => i.Index == connection);
            if (ReferenceEquals(subDomain, null))
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", channelSlot, connection);
                err = "channel format mismatch";
                return null;
            }

            // Return connection address
            return subDomain.Address;
        }
    }
}
