using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Hosts;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// What is assigned to each terminal slot: at most one thing a slot. The assignments of a
    /// host are dropped when its host id is given up.
    /// </summary>
    public class TerminalSlotAssignmentRegistry<T>
    {
        private readonly Dictionary<TerminalSlot, T> m_assignments = new Dictionary<TerminalSlot, T>();

        public TerminalSlotAssignmentRegistry()
        {
            NetManager.Instance.Hosts.HostIDDeallocated += HandleHostIdDeallocated;
        }

        /// <summary>
        /// Throws when something is assigned to the slot already.
        /// </summary>
        public void Assign(TerminalSlot terminalSlot, T assignment)
        {
            lock (m_assignments)
            {
                if (m_assignments.ContainsKey(terminalSlot))
                {
                    throw new ArgumentException("An assignment has already been registered against the provided terminal slot", "terminalSlot");
                }

                m_assignments.Add(terminalSlot, assignment);
            }

            OnAssigned(new[] { assignment });
        }

        /// <summary>
        /// Assigns each pair; throws, with none of them assigned, when a slot is taken.
        /// </summary>
        public void Assign(IDictionary<TerminalSlot, T> assignments)
        {
            lock (m_assignments)
            {
                if (assignments.Keys.Any(m_assignments.ContainsKey))
                {
                    throw new ArgumentException("An assignment has already been registered against a provided terminal slot", "assignments");
                }

                foreach (KeyValuePair<TerminalSlot, T> assignment in assignments)
                {
                    m_assignments.Add(assignment.Key, assignment.Value);
                }
            }

            OnAssigned(assignments.Values);
        }

        /// <summary>
        /// Told of what each Assign has just assigned, outside the lock.
        /// </summary>
        protected virtual void OnAssigned(ICollection<T> assigned)
        {
        }

        /// <summary>
        /// What is assigned to the slot, or the default value.
        /// </summary>
        public T GetAssignment(TerminalSlot terminalSlot)
        {
            lock (m_assignments)
            {
                T assignment;
                return m_assignments.TryGetValue(terminalSlot, out assignment) ? assignment : default(T);
            }
        }

        /// <summary>
        /// A copy of the assignments to the terminal's slots.
        /// </summary>
        public Dictionary<TerminalSlot, T> GetAssignmentsAtTerminal(Terminal terminal)
        {
            lock (m_assignments)
            {
                return m_assignments.Where(pair => pair.Key.Terminal.Equals(terminal)).ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }

        /// <summary>
        /// Drops every assignment to the terminal's slots.
        /// </summary>
        public void DeregisterAllAssignmentsAtTerminal(Terminal terminal)
        {
            lock (m_assignments)
            {
                foreach (TerminalSlot terminalSlot in m_assignments.Keys.Where(slot => slot.Terminal.Equals(terminal)).ToArray())
                {
                    m_assignments.Remove(terminalSlot);
                }
            }
        }

        private void HandleHostIdDeallocated(object sender, HostIdAllocationEventArgs e)
        {
            lock (m_assignments)
            {
                foreach (TerminalSlot terminalSlot in m_assignments.Keys.Where(slot => slot.Terminal.HostID == e.HostId).ToArray())
                {
                    m_assignments.Remove(terminalSlot);
                }
            }
        }
    }
}
