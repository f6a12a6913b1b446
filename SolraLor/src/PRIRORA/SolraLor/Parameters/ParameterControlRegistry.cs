using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// The parameter control providers registered for routing points of type T (e.g. DSP dests).
    /// </summary>
    public class ParameterControlRegistry<T>
    {
        private readonly object m_syncRoot = new object();
        private readonly Dictionary<T, IProvidesParameterControl> m_providers = new Dictionary<T, IProvidesParameterControl>();

        /// <summary>
        /// Registers the provider of a routing point, in place of any registered before.
        /// </summary>
        public void Register(T routingPoint, IProvidesParameterControl provider)
        {
            lock (m_syncRoot)
            {
                m_providers[routingPoint] = provider;
            }
        }

        /// <summary>
        /// The provider registered for the routing point, or null.
        /// </summary>
        public IProvidesParameterControl GetProvider(T routingPoint)
        {
            lock (m_syncRoot)
            {
                IProvidesParameterControl provider;
                return m_providers.TryGetValue(routingPoint, out provider) ? provider : null;
            }
        }

        /// <summary>
        /// A copy of the registrations: routing point and provider.
        /// </summary>
        public IEnumerable<KeyValuePair<T, IProvidesParameterControl>> Records
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_providers.ToArray();
                }
            }
        }
    }
}
