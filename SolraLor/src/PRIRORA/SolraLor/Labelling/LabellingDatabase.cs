using System.Collections.Generic;

namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// The labelling systems of this node, by id; each is made when first used.
    /// </summary>
    public sealed class LabellingDatabase
    {
        private readonly Dictionary<LabellingSystemId, LabellingSystem> m_systems = new Dictionary<LabellingSystemId, LabellingSystem>();

        /// <summary>
        /// The system of the id, if it has been used.
        /// </summary>
        public bool TryGetLabellingSystem(LabellingSystemId id, out LabellingSystem labellingSystem)
        {
            lock (m_systems)
            {
                return m_systems.TryGetValue(id, out labellingSystem);
            }
        }

        internal LabellingSystem GetOrCreate(LabellingSystemId id)
        {
            lock (m_systems)
            {
                LabellingSystem labellingSystem;
                if (!m_systems.TryGetValue(id, out labellingSystem))
                {
                    m_systems.Add(id, labellingSystem = new LabellingSystem(id));
                }

                return labellingSystem;
            }
        }
    }
}
