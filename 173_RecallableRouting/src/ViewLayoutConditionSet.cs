/*
 * Converts between a console channel address and a text destination ID. AttachDialog maps the
 * address's slot to a display number for its parity and prefixes "*" when the subhost is the
 * coupling one. DeployCommand reverses this: it parses the number and flag, maps back to the
 * regular slot number, then walks slot, output port and leg domains. A ChannelSearch instance
 * carries these values into the LINQ predicates, so each must be set before its search runs.
 */
namespace RecallableRouting
{
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    ///   Translator responsible for translating console channel destinations.
    /// </summary>
    internal class ViewLayoutConditionSet : MenuLoaderConditionSet
    {
        #region Declarations

        // Handy Strings
        private const string MirrorPrefix = "*";
        /// <summary>
        /// Group 1 is an optional "*" and group 2 the digits; the pattern is unanchored, so the
        /// first digit run is taken, e.g. "ch*12b" yields 12, mirrored.
        /// </summary>
        private const string ChannelIdPattern = @"(\*?)(\d+)";

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewLayoutConditionSet"/> class.
        ///   Constructor
        /// </summary>
        public ViewLayoutConditionSet()
        {
        }

        /// <summary>
        /// Read through NetManager.Instance on every access, not cached.
        /// </summary>
        private static DomainsManager DomainManager => NetManager.Instance.Domains;

        /// <summary>
        /// A null number gives an empty string; otherwise the prefix goes before the digits, e.g.
        /// 12 mirrored gives "*12".
        /// </summary>
        private string FormatChannelId(int? channelNum, bool isMirrored)
        {
            var builder = new System.Text.StringBuilder();
            if (channelNum != null)
            {
                builder.Append(channelNum);
                if (isMirrored)
                {
                    builder = builder.Insert(0, MirrorPrefix);
                }
            }

            return builder.ToString();
        }

        private bool TryParseChannelId(string id, out int channelNum, out bool isMirrored)
        {
            channelNum = 0;
            isMirrored = false;

            var tabNumberMatch = Regex.Match(id, ChannelIdPattern);
            // On success this pattern always has three groups, so in practice only input with no
            // digit run is rejected here.
            if (!tabNumberMatch.Success || tabNumberMatch.Groups.Count != 3)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Version Number invalid length.");
                return false;
            }

            // Group 1 always succeeds, possibly empty, so the flag depends on whether it captured
            // the prefix.
            isMirrored = tabNumberMatch.Groups[1].Success && tabNumberMatch.Groups[1].Value.Equals(MirrorPrefix);
            // A digit run too large for an int matches the pattern but fails here.
            if (!int.TryParse(tabNumberMatch.Groups[2].Value, out channelNum))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", tabNumberMatch.Groups[2].Value, id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the registry has no name for this number and parity; the
        /// subhost domain's name is appended only when the channel domain has more than one
        /// subdomain.
        /// </summary>
        private string GetChannelName(Io channelDom, Component subHostDom, int channelNum, AssignerRegularity regularity)
        {
            string allChannelName = PRIRORA.RecallableRouting.PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNum, regularity);

            var toolbar = new System.Text.StringBuilder();

            if (allChannelName != null)
            {
                toolbar.Append(allChannelName);

                // With a missing domain or subdomain list the null-conditional chain yields null,
                // and null > 1 is false.
                if (channelDom?.SubDomains?.Count() > 1)
                {
                    toolbar.Append(" ");
                    toolbar.Append(subHostDom.Name);
                }
            }

            return toolbar.ToString();
        }

        /// <summary>
        ///   Translates an Address for a console channel into a destination ID.
        /// </summary>
        /// <param name="address">Address to translate.</param>
        /// <returns>Destination ID, or null if failed.</returns>
        public BookmarkSerializerConditionSet AttachDialog(Address address)
        {
            // Either cast yields null when the domain is missing or of another kind.
            var subHostDom = DomainManager.GetDomain(address) as Component;
            var channelDom = DomainManager.GetDomain(address.CreateNester()) as Io;
            var subhostId = (PRIRORA.ConsoleIO.SubHostID)address.SubHost;
            if (!TeltanexTypeConditionSet.OpenIcon(subhostId))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", subhostId, address);
                return null;
            }

            // Determine whether it's mirroring and carriers
            bool carriersAndMirroring = false;
            PRIRORA.ConsoleIO.SubHostID carriersMirroringEqSubhost;
            // The subhost counts as mirrored only when converting COUPLING succeeds and equals the
            // address's subhost; otherwise INTRA parity is used.
            carriersAndMirroring = PRIRORA.ConsoleIO.SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.COUPLING, out carriersMirroringEqSubhost) && carriersMirroringEqSubhost.Equals(subhostId);

            // Determine port parity based on the AssignerRegularity.
            AssignerRegularity portParity = carriersAndMirroring ? AssignerRegularity.COUPLING : AssignerRegularity.INTRA;
            // DeployCommand applies the inverse GetRegular to this display number, so the two
            // mappings must stay paired.
            int nestedNum = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(portParity, (int)address.Slot);
            string toolbar = this.FormatChannelId(nestedNum, carriersAndMirroring);
            // The component is filled in only when the channel has more than one subdomain,
            // otherwise the field is empty.
            string project = channelDom?.SubDomains?.Count() > 1 ? address.Component.ToString() : string.Empty;
            string allChannelName = this.GetChannelName(channelDom, subHostDom, nestedNum, portParity);
            return new BookmarkSerializerConditionSet(toolbar, project, allChannelName);
        }

        /// <summary>
        ///   Creates an Address for a console channel from a destination ID.
        /// </summary>
        /// <param name="id"> Destination ID </param>
        /// <returns> Address on Success, null on Failure. </returns>
        public Address? DeployCommand(BookmarkSerializerConditionSet id)
        {
            var search = new ChannelSearch();
            if (!this.TryParseChannelId(id.Id, out int channelNum, out bool carriersAndMirroring))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", id.Id);
                return null;
            }

            // The mirror flag parsed from the ID chooses which of the two subhost addresses is
            // searched.
            var subHost = DomainManager.GetDomain(carriersAndMirroring ? TeltanexTypeConditionSet.nextHandler : TeltanexTypeConditionSet.wrapperAvailable) as SubHost;
            if (subHost == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
                return null;
            }

            // Must be set before the slot search below, which reads it through IsChannelSlot.
            search.ChannelNum = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetRegular(carriersAndMirroring ? AssignerRegularity.COUPLING : AssignerRegularity.INTRA, channelNum);

            // Get the Port Domain
            var portDom = subHost.SubDomains.FirstOrDefault(search.IsChannelSlot) as Slot;
            if (portDom == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", search.ChannelNum);
                return null;
            }

            // IsPortIo compares whole addresses, so this output address nested at index 1 under
            // the slot must be built before the next search.
            search.PortAddress = portDom.Address.CreateNested(1, RoutingAssignerArgs.IoStyle.OUTPUT);

            // Get the Destination Domain
            var channelDom = portDom.SubDomains.FirstOrDefault(search.IsPortIo) as Io;
            if (channelDom == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", search.ChannelNum);
                return null;
            }

            // An empty or non-numeric Index makes the leg 1, replacing the zero TryParse leaves on
            // failure.
            if (string.IsNullOrEmpty(id.Index) || !int.TryParse(id.Index, out search.LegNum))
            {
                search.LegNum = 1;
            }

            var legDom = channelDom.SubDomains.FirstOrDefault(search.IsLeg);
            if (legDom == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", search.ChannelNum, search.LegNum);
                return null;
            }

            return legDom.Address;
        }

        /// <summary>
        /// Holds the values used to find a channel's domains.
        /// </summary>
        private sealed class ChannelSearch
        {
            /// <summary>
            /// The channel num.
            /// </summary>
            public int? ChannelNum;

            /// <summary>
            /// The port address.
            /// </summary>
            public Address PortAddress;

            /// <summary>
            /// The leg num.
            /// </summary>
            public int LegNum;

            internal bool IsChannelSlot(Domain domain)
            {
                return domain.Address.Slot == this.ChannelNum;
            }

            internal bool IsPortIo(Domain domain)
            {
                return domain.Address.Equals(this.PortAddress);
            }

            internal bool IsLeg(Domain domain)
            {
                return domain.Index == this.LegNum;
            }
        }
    }
}
