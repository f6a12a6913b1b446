using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor.Domains.Reporting
{
    /// <summary>
    /// Watches the domains under one host address and tells when the global tags any of them
    /// carries change.
    /// </summary>
    public sealed class GlobalTagChangesReporter
    {
        private readonly object m_lock = new object();

        private readonly DomainsManager m_domains;

        private readonly Address m_hostAddress;

        private readonly Dictionary<Address, int[]> m_globalTagUids = new Dictionary<Address, int[]>();

        public GlobalTagChangesReporter(DomainsManager domains, Address hostAddress)
        {
            m_domains = domains;
            m_hostAddress = hostAddress;
            m_domains.DomainRegistered += OnDomainRegistered;
            m_domains.DomainUnregistered += OnDomainUnregistered;
            m_domains.DomainPropertyChanged += OnDomainPropertyChanged;
            Domain host = m_domains.GetDomain(hostAddress);
            if (host != null)
            {
                lock (m_lock)
                {
                    foreach (Domain domain in host.SelfAndDescendants())
                    {
                        m_globalTagUids[domain.Address] = GlobalTagUids(domain.Tags);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when a domain under the host address gains or loses a global tag.
        /// </summary>
        public event EventHandler AnyGlobalTagsChanged;

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            Domain domain = m_domains.GetDomain(e.Item);
            if (domain != null && m_hostAddress.EqualsOrNests(e.Item))
            {
                lock (m_lock)
                {
                    m_globalTagUids[e.Item] = GlobalTagUids(domain.Tags);
                }
            }
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            lock (m_lock)
            {
                m_globalTagUids.Remove(e.Item);
            }
        }

        private void OnDomainPropertyChanged(object sender, EventArgs e)
        {
            var tagsArgs = e as TagsEventArgs<Address>;
            if (tagsArgs == null || !m_hostAddress.EqualsOrNests(tagsArgs.Id))
            {
                return;
            }

            int[] uids = GlobalTagUids(tagsArgs.Tags);
            lock (m_lock)
            {
                int[] previous;
                if (m_globalTagUids.TryGetValue(tagsArgs.Id, out previous) && previous.SequenceEqual(uids))
                {
                    return;
                }

                m_globalTagUids[tagsArgs.Id] = uids;
            }

            AnyGlobalTagsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static int[] GlobalTagUids(ITag[] tags)
        {
            return (tags ?? new ITag[0]).OfType<GlobalTagReference>().Select(reference => reference.Uid).OrderBy(uid => uid).ToArray();
        }
    }
}
