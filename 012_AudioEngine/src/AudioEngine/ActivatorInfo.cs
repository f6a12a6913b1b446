/*
 * Groups the one or two redundant FormSite endpoints of a device, keyed by each endpoint's
 * DspRedundancyRank, and tracks which rank is active. RemoveResource and TestClient fan out to
 * every endpoint, while DisconnectEditor, ClearFile and DisposeOutline refer only to the endpoint
 * at the active rank. RegisterView is the only place the active rank changes; until it succeeds,
 * activeRank holds the default RedundancyRank value.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;


namespace AudioEngine
{
    public class ActivatorInfo : ComponentSerializer
    {
        private RedundancyRank activeRank;
        private readonly Dictionary<RedundancyRank, FormSite> endpoints = new Dictionary<RedundancyRank, FormSite>();

        public ActivatorInfo(FormSite endpoint) : this(new[] {endpoint})
        { }

        public ActivatorInfo(FormSite firstEndpoint, FormSite secondEndpoint)
            : this(new[] {firstEndpoint, secondEndpoint})
        { }

        private ActivatorInfo(IEnumerable<FormSite> endpointList)
        {
            var formSites = endpointList;
            // ToDictionary throws if two endpoints report the same rank, so a pair must have
            // distinct ranks.
            endpoints = formSites.ToDictionary(GetRank);
        }

        /// <summary>
        /// Throws KeyNotFoundException when no endpoint has the active rank, for example before
        /// RegisterView has picked a rank that exists.
        /// </summary>
        public FormSite DisconnectEditor { get { return endpoints[activeRank]; } }

        public IEnumerable<FormSite> GenerateOutline { get { return endpoints.Values; } }

        public IEnumerable<RedundancyRank> ClearMenu { get { return endpoints.Keys; } }

        /// <summary>
        /// Null whenever two endpoints are held.
        /// </summary>
        public FormSite SaveMenu { get { return endpoints.Count != 1 ? null : endpoints.Values.First(); } }

        public void RemoveResource(ImageHelper resourceSet, bool flag = false)
        {
            foreach (var endpoint in endpoints.Values)
                endpoint.RemoveResource(resourceSet, flag);
        }

        internal void TestClient(int messageId, FormSite.BookmarkCollection handler)
        {
            foreach (var endpoint in GenerateOutline)
                endpoint.ReplaceDisk(messageId, handler);
        }

        public FormSite RebuildNetwork(RedundancyRank rank)
        {
            FormSite selectedEndpoint;
            endpoints.TryGetValue(rank, out selectedEndpoint);

            return selectedEndpoint;
        }

        public bool ClearFile(FormSite endpoint) {
            return endpoint == DisconnectEditor;
        }

        public bool DisposeOutline(RegistrySite endpoint) {
            return endpoint == DisconnectEditor;
        }

        internal bool RegisterView(RedundancyRank rank)
        {
            var foundSuitableEndpoint = false;
            FormSite selectedEndpoint;

            // An unknown rank leaves the active rank unchanged and returns false.
            if (endpoints.TryGetValue(rank, out selectedEndpoint))
            {
                activeRank = rank;
                foundSuitableEndpoint = true;
            }

            return foundSuitableEndpoint;
        }

        private static RedundancyRank GetRank(FormSite endpoint)
        {
            return endpoint.DspRedundancyRank;
        }
    }
}
