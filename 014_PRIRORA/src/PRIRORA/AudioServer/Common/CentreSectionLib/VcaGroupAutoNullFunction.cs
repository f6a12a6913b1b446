using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.GenericFunctionLib.RealVcaMasterSlaveGenericGrouping;


namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    /// <summary>
    /// Console-wide group auto-null switch. Sets AutoNullMasterAssignments on every registered VCA
    /// slave grouping.
    /// </summary>
    public class VcaGroupAutoNullFunction : BoolGenericFunction
    {
        private bool m_lastStateApplied;

        private readonly HashSet<RealVcaMasterSlaveGenericGrouping> m_controlledSlaveVcaGroupings = new HashSet<RealVcaMasterSlaveGenericGrouping>();


        private static readonly BoolValueEventArgs s_initVal = BoolValueEventArgs.False;


        public VcaGroupAutoNullFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(s_initVal, false)
        {
            // Start with stored value unchanged
            m_lastStateApplied = CurrentBoolValue.BoolValue;

            // Combo control/storage
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, new [] { "Null", "AutoNull", "Group Auto-Null" }, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            var newValue = CurrentBoolValue.BoolValue;
            if (newValue != m_lastStateApplied)
            {
                m_lastStateApplied = newValue;

                RealVcaMasterSlaveGenericGrouping[] slaveGroupingsCopy;
                lock (m_controlledSlaveVcaGroupings)
                {
                    // Snapshot under the lock so registration changes during notification do not
                    // disturb the loop.
                    slaveGroupingsCopy = m_controlledSlaveVcaGroupings.ToArray();
                }

                foreach (var slaveGrouping in slaveGroupingsCopy)
                {
                    SetAutoNullState(slaveGrouping);
                }
            }
        }


        /// <summary>
        /// VCA Groupings will call this to register for updates to the state of this function.
        /// </summary>
        /// <param name="vcaGrouping">Slave grouping (VCA) that should deal with automatic nulling of master assignments</param>
        public void RegisterVcaGrouping(RealVcaMasterSlaveGenericGrouping vcaGrouping)
        {
            lock (m_controlledSlaveVcaGroupings)
            {
                m_controlledSlaveVcaGroupings.Add(vcaGrouping);
            }

            // A new grouping takes the current value straight away. This runs outside the lock.
            SetAutoNullState(vcaGrouping);
        }


        /// <summary>
        /// VCA Groupings will call this to deregister for updates to the state of this function if they are about to be destroyed.
        /// </summary>
        public void DeregisterVcaGrouping(RealVcaMasterSlaveGenericGrouping slaveGenericGrouping)
        {
            lock (m_controlledSlaveVcaGroupings)
            {
                m_controlledSlaveVcaGroupings.Remove(slaveGenericGrouping);
            }
        }


        /// <summary>
        /// For internal use and for VCA Grouping slaves to register themselves.
        /// </summary>
        /// <param name="vcaGrouping">VCA Group to inform</param>
        private void SetAutoNullState(RealVcaMasterSlaveGenericGrouping vcaGrouping)
        {
            // Reads the current value, not the last applied one.
            vcaGrouping.AutoNullMasterAssignments = CurrentBoolValue.BoolValue;
        }

    }
}
