using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// A registry of <see cref="ParameterLink"/>s.
    /// </summary>
    public class ParameterLinkRegistry
    {
        /// <summary>
        /// One lock guards both sets. m_allParametersInLinks is meant to hold the IDs of the links
        /// in m_allLinks.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly HashSet<ParameterLink> m_allLinks = new HashSet<ParameterLink>();
        private readonly HashSet<DeviceParameterId> m_allParametersInLinks = new HashSet<DeviceParameterId>();

        /// <summary>
        /// All the links stored in this registry.
        /// </summary>
        public ParameterLink[] AllLinks
        {
            get
            {
                lock (m_lock)
                {
                    return m_allLinks.ToArray();
                }
            }
        }

        /// <summary>
        /// Indicates whether the parameter with the provided <see cref="DeviceParameterId"/> is linked.
        /// </summary>
        public bool ParameterIslinked(DeviceParameterId parameterId)
        {
            lock (m_lock)
            {
                return m_allParametersInLinks.Contains(parameterId);
            }
        }

        /// <summary>
        /// Attempts to retrieve a <see cref="ParameterLink"/> by the ID of a contained <see cref="DeviceParameterId"/>.
        /// </summary>
        /// <param name="id">The ID of the contained <see cref="DeviceParameterId"/>.</param>
        /// <returns>The link if the search was succesful, <see langword="null"/> otherwise.</returns>
        public ParameterLink GetLink(DeviceParameterId id)
        {
            lock (m_lock)
            {
                // Monitor locks are re-entrant, so the nested lock taken by ParameterIslinked does
                // not block this thread.
                if (ParameterIslinked(id))
                {
                    return m_allLinks.FirstOrDefault(link => link.ContainsId(id));
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a link to the registry. Any other links that contained any of the <see cref="DeviceParameterId"/>s contained within the new link will be removed.
        /// </summary>
        public void AddOrReplaceLink(ParameterLink link)
        {
            lock (m_lock)
            {
                // Adding a link equal to one already stored does nothing.
                if (m_allLinks.Contains(link))
                {
                    return;
                }

                // Any stored link sharing an ID with the new link is dropped as a whole, so one
                // parameter sits in at most one link.
                foreach (var deviceParameterId in link.Ids)
                {
                    if (m_allParametersInLinks.Contains(deviceParameterId))
                    {
                        m_allParametersInLinks.Remove(deviceParameterId);
                        foreach (var oldLink in m_allLinks.Where(n => n.ContainsId(deviceParameterId)).ToList())
                        {
                            m_allParametersInLinks.ExceptWith(oldLink.Ids);
                        }
                        m_allLinks.RemoveWhere(n => n.ContainsId(deviceParameterId));
                    }
                }

                m_allLinks.Add(link);
                foreach (var deviceParameterId in link.Ids)
                {
                    m_allParametersInLinks.Add(deviceParameterId);
                }
            }
        }
        
        /// <summary>
        /// Removes a link from the registry.
        /// </summary>
        public void RemoveLink(ParameterLink link)
        {
            lock (m_lock)
            {
                m_allLinks.Remove(link);
                foreach (var deviceParameterId in link.Ids)
                {
                    m_allParametersInLinks.Remove(deviceParameterId);
                }
            }
        }
    }
}
