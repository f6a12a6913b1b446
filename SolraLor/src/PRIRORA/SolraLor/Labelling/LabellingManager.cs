using System;
using System.Linq;

namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// The node's label associations: registers, changes and removes them in their labelling
    /// systems and tells of each change.
    /// </summary>
    public sealed class LabellingManager
    {
        private static readonly LabellingManager s_instance = new LabellingManager();

        private readonly LabellingDatabase m_labellingDatabase = new LabellingDatabase();

        private LabellingManager()
        {
        }

        public static LabellingManager Instance
        {
            get { return s_instance; }
        }

        public event EventHandler<LabelAssociationEventArgs> LabelAssociationRegistered;

        public event EventHandler<LabelAssociationEventArgs> LabelAssociationChanged;

        public event EventHandler<RegistrationEventArgs<Address>> LabelAssociationDeregistered;

        /// <summary>
        /// Raised once per association of a label that changes, for the domains that show it.
        /// </summary>
        public event EventHandler<LabelAssociationEventArgs> LabelWithAssociationChanged;

        public LabellingDatabase LabellingDatabase
        {
            get { return m_labellingDatabase; }
        }

        /// <summary>
        /// False when the address already has a label in the system.
        /// </summary>
        public bool TryRegisterLabelAssociation(LabellingSystemId systemId, LabelAssociation association)
        {
            if (!m_labellingDatabase.GetOrCreate(systemId).TryRegister(association))
            {
                return false;
            }

            LabelAssociationRegistered?.Invoke(this, new LabelAssociationEventArgs(association));
            return true;
        }

        /// <summary>
        /// False when the system already holds a label of the id.
        /// </summary>
        public bool TryRegisterLabel(LabellingSystemId systemId, Label label)
        {
            LabellingSystem labellingSystem = m_labellingDatabase.GetOrCreate(systemId);
            if (!labellingSystem.TryRegisterLabel(label))
            {
                return false;
            }

            // The domains already associated with the label's id now show its text.
            foreach (LabelAssociation association in labellingSystem.AllLabelAssociations.Where(a => a.LabelId == label.Id))
            {
                LabelWithAssociationChanged?.Invoke(this, new LabelAssociationEventArgs(association));
            }

            return true;
        }

        /// <summary>
        /// False when the system holds no label of the id.
        /// </summary>
        public bool TryGetLabel(LabellingSystemId systemId, ushort labelId, out Label label)
        {
            label = null;
            LabellingSystem labellingSystem;
            return m_labellingDatabase.TryGetLabellingSystem(systemId, out labellingSystem) && labellingSystem.TryGetLabel(labelId, out label);
        }

        /// <summary>
        /// False when the address has no label in the system.
        /// </summary>
        public bool TryGetLabelAssociationByAddress(LabellingSystemId systemId, Address address, out LabelAssociation association)
        {
            association = null;
            LabellingSystem labellingSystem;
            return m_labellingDatabase.TryGetLabellingSystem(systemId, out labellingSystem) && labellingSystem.TryGetAssociation(address, out association);
        }

        /// <summary>
        /// False when the address has no label in the system.
        /// </summary>
        public bool TryUpdateLabelAssociation(LabellingSystemId systemId, LabelAssociation association)
        {
            if (!m_labellingDatabase.GetOrCreate(systemId).TryUpdate(association))
            {
                return false;
            }

            LabelAssociationChanged?.Invoke(this, new LabelAssociationEventArgs(association));
            return true;
        }

        /// <summary>
        /// False when the address has no label in the system.
        /// </summary>
        public bool TryDeregisterLabelAssociation(LabellingSystemId systemId, Address address)
        {
            if (!m_labellingDatabase.GetOrCreate(systemId).TryDeregister(address))
            {
                return false;
            }

            LabelAssociationDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(address));
            return true;
        }
    }
}
