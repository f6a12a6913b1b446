/*
 * Converts between console channel addresses and channel locations made of an id, a number and an
 * index. FreeCondition builds a location from an address using the domain tree, the display-number
 * map and the channel name registry. ConnectEmulator reverses this by parsing the id, mapping the
 * display number to a slot and descending from the slot to its input Io and then to a leg. A
 * leading "*" in the id marks a synth channel, which selects AssignerRegularity.SynthChannel
 * instead of PbChannel for every number mapping.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.ConsoleIO;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
    /// <summary>
    /// Queue for Channel Paths that need to be translated into an SolraLor address.
    /// </summary>
    class PageContextActivityQueue : ClientLoaderActivityQueue
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleChannelDestinationTranslator");
        /// <summary>
        /// Fetched from NetManager.Instance on every access; nothing is cached here.
        /// </summary>
        private static DomainsManager DomainManager
        {
            get { return NetManager.Instance.Domains; }
        }
        private const string SynthPrefix = "*";
        /// <summary>
        /// Group 1 captures an optional "*" and group 2 the digits. The pattern is unanchored, so
        /// "ch*12x" also matches, with synth set and number 12.
        /// </summary>
        private const string ChannelIdPattern = "(\\*?)(\\d+)";

        /// <summary>
        /// A null number gives an empty string; 5 gives "5", or "*5" for a synth channel.
        /// </summary>
        private string FormatChannelId(int? channelNumber, bool isSynthChannel)
        {
            StringBuilder builder = new StringBuilder();

            if (channelNumber.HasValue)
            {
                builder.Append(channelNumber);
                if (isSynthChannel)
                {
                    builder = builder.Insert(0, SynthPrefix);
                }
            }

            return builder.ToString();
        }

        private bool TryParseChannelId(string channelId, out int channelNumber, out bool isSynthChannel)
        {
            // Outputs are reset first so they hold defined values on every failure path.
            channelNumber = 0;
            isSynthChannel = false;

            Match match = Regex.Match(channelId, ChannelIdPattern);
            // An id with no digits, such as "*", fails here. A null id makes Regex.Match throw.
            if (!match.Success || match.Groups.Count != 3)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Channel Number invalid length.");
                return false;
            }

            isSynthChannel = match.Groups[1].Success && match.Groups[1].Value.Equals(SynthPrefix);

            // Digit runs beyond the int range make TryParse fail, e.g. "99999999999".
            if (!int.TryParse(match.Groups[2].Value, out channelNumber))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", match.Groups[2].Value, channelId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the registry has no name for the channel, so no component
        /// name is appended either.
        /// </summary>
        private string FormatChannelName(Io channelIo, Component component, int channelNumber, AssignerRegularity regularity)
        {
            string channelName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, regularity);

            StringBuilder builder = new StringBuilder();
            if (channelName != null)
            {
                builder.Append(channelName);
                // A null Io or SubDomains lifts the comparison to false, so the component name is
                // added only for an Io with several sub-domains.
                if (channelIo?.SubDomains?.Count() > 1)
                {
                    builder.Append(" ");
                    builder.Append(component.Name);
                }
            }

            return builder.ToString();
        }

        public SymbolSerializerActivityQueue FreeCondition(Address address, out string statusMessage)
        {
            statusMessage = null;
            Component component = DomainManager.GetDomain(address) as Component;
            Io channelSource = DomainManager.GetDomain(address.CreateNester()) as Io;

            // Addresses whose sub-host DatabaseStackActivityQueue.JoinCommand rejects produce no
            // location.
            SubHostID subHost = (SubHostID)address.SubHost;
            if (!DatabaseStackActivityQueue.JoinCommand(subHost))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", subHost, address);
                return null;
            }

            // Counts as synth only when the sub-host equals the one SynthChannel converts to. If
            // that conversion fails, every address is treated as a Pb channel.
            bool isSynthChannel = AssignerRegularity.SynthChannel.ToSubHostId(out SubHostID subHostId) && subHostId.Equals(subHost);
            int channel = PathNumMapViewer.TheViewer.GetDisplayNumber(isSynthChannel ? AssignerRegularity.SynthChannel : AssignerRegularity.PbChannel, address.Slot);
            string id = FormatChannelId(channel, isSynthChannel);
            // The component number is written only for an Io with several sub-domains, matching
            // the name suffix rule in FormatChannelName.
            string number = channelSource?.SubDomains?.Count() > 1 ? address.Component.ToString() : string.Empty;
            string index = FormatChannelName(channelSource, component, channel, isSynthChannel ? AssignerRegularity.SynthChannel : AssignerRegularity.PbChannel);

            return new SymbolSerializerActivityQueue(id, number, index);
        }

        public Address? ConnectEmulator(SymbolSerializerActivityQueue channelLocation, out string statusMessage)
        {
            statusMessage = null;
            if (!TryParseChannelId(channelLocation.Id, out int channelNumber, out bool isSynthChannel))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", channelLocation.Id);
                return null;
            }

            // Synth ids look up the firstUserData sub-host; all other ids use currentKeywords.
            var channelSubHost = DomainManager.GetDomain(isSynthChannel ? DatabaseStackActivityQueue.firstUserData : DatabaseStackActivityQueue.currentKeywords) as SubHost;
            if (channelSubHost == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
                return null;
            }

            // Maps the display number back to a slot, e.g. id "*3" asks the SynthChannel map for
            // the slot shown as channel 3.
            int? slotNumber = PathNumMapViewer.TheViewer.GetRegular(isSynthChannel ? AssignerRegularity.SynthChannel : AssignerRegularity.PbChannel, channelNumber);
            Slot channelSlot = channelSubHost.SubDomains.FirstOrDefault(domain => domain.Address.Slot == slotNumber) as Slot;
            // Only the missing-slot and missing-leg cases set a status message. The other failures
            // return null with a trace only.
            if (channelSlot == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", slotNumber);
                statusMessage = "channel not configured";
                return null;
            }

            // Input A is the address nested under the slot with index 1 and Source style.
            Address inputAddress = channelSlot.Address.CreateNested(1, RoutingAssignerArgs.IoStyle.Source);
            Io channelIo = channelSlot.SubDomains.FirstOrDefault(domain => domain.Address.Equals(inputAddress)) as Io;
            if (channelIo == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", slotNumber);
                return null;
            }

            int leg;
            // An empty or non-numeric index defaults to leg 1, so Index "" and "L2" both pick leg
            // 1.
            if (string.IsNullOrEmpty(channelLocation.Index) || !int.TryParse(channelLocation.Index, out leg))
            {
                leg = 1;
            }
            Domain channel = channelIo.SubDomains.FirstOrDefault(domain => domain.Index == leg);
            if (channel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", slotNumber, leg);
                statusMessage = "channel format mismatch";
                return null;
            }

            // The leg's address is the destination used by the caller.
            return channel.Address;
        }
    }
}
