using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// The label associations of one labelling system: at most one per address.
    /// </summary>
    public sealed class LabellingSystem
    {
        private readonly Dictionary<Address, LabelAssociation> m_associations = new Dictionary<Address, LabelAssociation>();

        private readonly Dictionary<ushort, Label> m_labels = new Dictionary<ushort, Label>();

        public LabellingSystem(LabellingSystemId id)
        {
            Id = id;
        }

        public LabellingSystemId Id { get; private set; }

        public LabelAssociation[] AllLabelAssociations
        {
            get
            {
                lock (m_associations)
                {
                    return m_associations.Values.ToArray();
                }
            }
        }

        internal bool TryRegister(LabelAssociation association)
        {
            lock (m_associations)
            {
                if (m_associations.ContainsKey(association.Address))
                {
                    return false;
                }

                m_associations.Add(association.Address, association);
                return true;
            }
        }

        internal bool TryGetAssociation(Address address, out LabelAssociation association)
        {
            lock (m_associations)
            {
                return m_associations.TryGetValue(address, out association);
            }
        }

        internal bool TryRegisterLabel(Label label)
        {
            lock (m_labels)
            {
                if (m_labels.ContainsKey(label.Id))
                {
                    return false;
                }

                m_labels.Add(label.Id, label);
                return true;
            }
        }

        internal bool TryGetLabel(ushort labelId, out Label label)
        {
            lock (m_labels)
            {
                return m_labels.TryGetValue(labelId, out label);
            }
        }

        internal bool TryUpdate(LabelAssociation association)
        {
            lock (m_associations)
            {
                if (!m_associations.ContainsKey(association.Address))
                {
                    return false;
                }

                m_associations[association.Address] = association;
                return true;
            }
        }

        internal bool TryDeregister(Address address)
        {
            lock (m_associations)
            {
                return m_associations.Remove(address);
            }
        }
    }
}
